using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;

namespace Sydavex.Tests.Harness;

/// <summary>
/// One run of the app on the device (stubs/Android/Device) against the server: sends commands and returns the screen
/// the device prints after each one.
/// </summary>
public sealed class Device : IDisposable
{
    readonly Process _process;
    readonly BlockingCollection<string> _lines = new();
    readonly string _ownDataDir;
    readonly StringBuilder _stderr = new();

    /// <summary>The last screen printed.</summary>
    public Screen Screen { get; private set; }

    /// <summary>The device's data folder (settings file, downloads); it outlives the run when given.</summary>
    public string DataDir { get; }

    public Device(ServerFixture server, string dataDir = null) : this(server.Root, dataDir)
    {
    }

    /// <summary>A device whose API and web hosts are at root.</summary>
    public Device(string root, string dataDir = null)
    {
        DataDir = dataDir ?? (_ownDataDir = Directory.CreateTempSubdirectory("sydavex-device-").FullName);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        start.ArgumentList.Add(ServerFixture.Built("DeviceDll"));
        start.Environment["SYDAVEX_API_URL"] = root;
        start.Environment["SYDAVEX_WEB_URL"] = root;
        start.Environment["SYDAVEX_DATA_DIR"] = DataDir;
        start.StandardOutputEncoding = Encoding.UTF8;
        _process = Process.Start(start);
        _process.OutputDataReceived += (s, e) => { if (e.Data != null) _lines.Add(e.Data); else _lines.CompleteAdding(); };
        _process.ErrorDataReceived += (s, e) => { lock (_stderr) _stderr.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        Screen = Read();
    }

    /// <summary>Sends one command (see the README's device commands) and returns the screen that follows it.</summary>
    public Screen Do(string command)
    {
        _process.StandardInput.WriteLine(command);
        _process.StandardInput.Flush();
        return Screen = Read();
    }

    /// <summary>Looks at the screen again until it shows text, or fails after the timeout.</summary>
    public Screen WaitFor(string text, int timeoutMs = 15000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!Screen.Has(text))
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException($"Screen never showed \"{text}\". Last screen:\n{Screen}");
            Do("wait 250");
        }
        return Screen;
    }

    /// <summary>What the app wrote to standard error (e.g. errors reported to crash analytics).</summary>
    public string Errors { get { lock (_stderr) return _stderr.ToString(); } }

    Screen Read()
    {
        var log = new List<string>();
        var lines = new List<string>();
        var inScreen = false;
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            if (!_lines.TryTake(out var line, deadline - DateTime.UtcNow < TimeSpan.Zero ? TimeSpan.Zero : deadline - DateTime.UtcNow))
                throw new InvalidOperationException($"The device printed no screen (exited: {_lines.IsCompleted}).\n{string.Join("\n", log)}\n{Errors}");
            if (line == "== screen")
                inScreen = true;
            else if (line == "== end")
                return new Screen(lines, log);
            else
                (inScreen ? lines : log).Add(line);
        }
    }

    public void Dispose()
    {
        try
        {
            _process.StandardInput.WriteLine("quit");
            _process.StandardInput.Close();
            if (!_process.WaitForExit(5000))
                _process.Kill(true);
        }
        catch (Exception e) when (e is IOException || e is InvalidOperationException) { }
        _process.Dispose();
        if (_ownDataDir != null)
            try { Directory.Delete(_ownDataDir, true); } catch (IOException) { }
    }
}

/// <summary>
/// A screen as the device prints it: "page: Type | title=..", "stack: ..", "toolbar: ..", one line per element shown
/// ("Kind#name: value | extra"), "  row i: ..", "alert: title | message | buttons=..", "loader: on/off", "toast: ..".
/// </summary>
public sealed class Screen
{
    public Screen(List<string> lines, List<string> log)
    {
        Lines = lines;
        Log = log;
    }

    public List<string> Lines { get; }

    /// <summary>What the device printed before the screen: the command echo, "!! not found", "!! exception" lines.</summary>
    public List<string> Log { get; }

    public string Page => Field("page: ")?.Split(" | ")[0];

    public string Alert => Field("alert: ");

    public bool Loader => Field("loader: ")?.StartsWith("on") == true;

    public bool Has(string text) => Lines.Any(l => l.Contains(text));

    /// <summary>The value of the element with that x:Name, e.g. Value("txtemail").</summary>
    public string Value(string name) => Lines.Select(l => l.IndexOf("#" + name + ": ") is var at and >= 0 && !l.StartsWith(" ") ? l.Substring(at + name.Length + 3).Split(" | ")[0] : null).FirstOrDefault(v => v != null);

    public List<string> Rows => Lines.Where(l => l.StartsWith("  row ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToList();

    string Field(string prefix) => Lines.FirstOrDefault(l => l.StartsWith(prefix))?.Substring(prefix.Length);

    public override string ToString() => string.Join("\n", Log.Concat(Lines));
}
