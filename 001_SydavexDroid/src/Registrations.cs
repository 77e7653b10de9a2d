using Xamarin.Forms;

// Services the shared app gets through DependencyService.
[assembly: Dependency(typeof(Sydavex.Droid.Services.ProgressService))]
[assembly: Dependency(typeof(Sydavex.Droid.Services.InfoService))]
[assembly: Dependency(typeof(Sydavex.Droid.Services.BadgeService))]
[assembly: Dependency(typeof(Sydavex.Droid.Services.ToolbarItemBadgeService))]

// Renderers for the shared controls they are written for.
[assembly: ExportRenderer(typeof(Sydavex.EntryBorderColor), typeof(Sydavex.Droid.Renderers.EntryBorderColorRenderer))]
[assembly: ExportRenderer(typeof(Sydavex.BorderlessEntry), typeof(Sydavex.Droid.Renderers.BorderlessEntryRenderer))]
[assembly: ExportRenderer(typeof(Sydavex.BorderlessPickerEntry), typeof(Sydavex.Droid.Renderers.BorderlessPickerEntryRenderer))]
[assembly: ExportRenderer(typeof(Sydavex.CustomWebView), typeof(Sydavex.Droid.Renderers.CustomWebViewRenderer))]
[assembly: ExportRenderer(typeof(Sydavex.EditorXF), typeof(Sydavex.Droid.Renderers.BorderlessEditorRenderer))]
