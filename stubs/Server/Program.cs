// Stands in for the app's back end: one ASP.NET Core program serving the API host (<root>/login,
// <root>/api/v2.2/...) and the web host (<root>/Home/..., <root>/App/...). Its data lives in memory
// (Store), seeded from Seed/*.json. Start: dotnet Server.dll --urls http://127.0.0.1:0
using Sydavex.Server;
using Sydavex.Server.Routes;

var builder = WebApplication.CreateBuilder(args);
// Keeps the console to the "Now listening on" line and the mail the server sends.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "Seed")));

var app = builder.Build();
app.MapAccount();
app.MapProviderBook();
app.MapMessages();
app.MapPatients();
app.MapHealthProfile();
app.MapLabs();
app.MapNotifications();
app.MapVideoHub();
app.Run();
