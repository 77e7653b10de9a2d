// Stands in for Android.OS (Mono.Android): Bundle and the StrictMode VM policy that SplashActivity installs.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Dictionary<string, object>
    {
    }

    public static class StrictMode
    {
        public static VmPolicy CurrentVmPolicy { get; private set; }

        public static void SetVmPolicy(VmPolicy policy)
        {
            CurrentVmPolicy = policy;
        }

        public sealed class VmPolicy
        {
            internal VmPolicy(List<string> checks)
            {
                Checks = checks;
            }

            public IReadOnlyList<string> Checks { get; }

            public sealed class Builder
            {
                readonly List<string> _checks = new List<string>();

                /// <summary>
                /// This Builder has no detect or penalty methods, so every policy it builds has no
                /// checks.
                /// </summary>
                public VmPolicy Build()
                {
                    return new VmPolicy(new List<string>(_checks));
                }
            }
        }
    }
}
