// Stands in for Android.Runtime.ResourceIdManager (Mono.Android), which the generated Resource.Designer.cs calls.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        static bool _updated;

        public static void UpdateIdValues()
        {
            // Resource ids of the app and its libraries are already final in this single-assembly build.
            _updated = true;
        }
    }
}
