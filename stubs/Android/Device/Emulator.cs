// What the Android platform does for Xamarin.Forms after each piece of main-thread work: pages become platform-enabled,
// the pages that come into view or leave it get Appearing / Disappearing, elements get their registered renderers,
// and the toolbar's menu follows the toolbar items of the page shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Support.V7.Widget;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Registrar = Xamarin.Forms.Internals.Registrar;

namespace Sydavex.Device
{
    static class Emulator
    {
        static readonly ConditionalWeakTable<Element, IVisualElementRenderer> Renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<Picker, object> Pickers = new ConditionalWeakTable<Picker, object>();

        /// <summary>The picker whose list is open: focused by the app, shown even when the picker itself is hidden.</summary>
        public static Picker OpenPicker;
        static List<Page> _shown = new List<Page>();

        public static Application App => Application.Current;

        /// <summary>The pages in view, outermost first: the root or top modal page, then each container's current page.</summary>
        public static List<Page> Chain()
        {
            var chain = new List<Page>();
            var root = App?.MainPage;
            if (root == null)
                return chain;
            var modals = root.Navigation.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : root;
            while (page != null)
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                {
                    if (flyout.Flyout != null)
                        chain.Add(flyout.Flyout);
                    page = flyout.Detail;
                }
                else if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is MultiPage<Page> multi)
                    page = multi.CurrentPage;
                else
                    page = null;
            }
            return chain;
        }

        /// <summary>The page the user sees: the open menu, or the innermost page.</summary>
        public static Page Visible(List<Page> chain)
        {
            var menu = chain.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            return menu?.Flyout ?? chain.LastOrDefault();
        }

        static Page _root;

        public static void AfterItem()
        {
            if (App == null)
                return;
            // As Android's platform does when MainPage is set, the new root starts without the old modal pages.
            if (App.MainPage != _root)
            {
                for (int i = App.MainPage?.Navigation.ModalStack.Count ?? 0; _root != null && i > 0; i--)
                    App.MainPage.Navigation.PopModalAsync(false);
                _root = App.MainPage;
            }
            for (int round = 0; round < 5; round++)
            {
                EnablePages();
                var chain = Chain();
                if (chain.SequenceEqual(_shown))
                    break;
                var old = _shown;
                _shown = chain;
                foreach (var page in old.Where(p => !chain.Contains(p)).Reverse())
                    MainLoop.Run(page.SendDisappearing);
                foreach (var page in chain.Where(p => !old.Contains(p)))
                    MainLoop.Run(page.SendAppearing);
            }
            foreach (var page in _shown.Where(p => !(p is NavigationPage) && !(p is FlyoutPage)))
                AttachRenderers(page);
            SyncToolbar();
        }

        static void EnablePages()
        {
            var root = App.MainPage;
            if (root == null)
                return;
            foreach (var top in new[] { root }.Concat(root.Navigation.ModalStack))
            {
                top.IsPlatformEnabled = true;
                foreach (var page in ((IElementController)top).Descendants().OfType<Page>())
                    page.IsPlatformEnabled = true;
            }
        }

        static void AttachRenderers(Page page)
        {
            foreach (var element in ((IElementController)page).Descendants().OfType<VisualElement>())
            {
                // As Android's picker renderer does, a focus request opens the picker's list.
                if (element is Picker picker && !Pickers.TryGetValue(picker, out _))
                {
                    Pickers.Add(picker, null);
                    picker.FocusChangeRequested += (s, e) => { OpenPicker = e.Focus ? picker : OpenPicker == picker ? null : OpenPicker; e.Result = true; };
                }
                if (Renderers.TryGetValue(element, out _))
                    continue;
                var type = Registrar.Registered.GetHandlerType(element.GetType());
                if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Forms.Context);
                Renderers.Add(element, renderer);
                MainLoop.Run(() => renderer.SetElement(element));
            }
        }

        public static IVisualElementRenderer RendererOf(Element element)
        {
            return Renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        /// <summary>Toolbar items in view: the inner page's first, then those of the pages around it.</summary>
        public static List<ToolbarItem> ToolbarItems(List<Page> chain)
        {
            var items = new List<ToolbarItem>();
            foreach (var page in Enumerable.Reverse(chain))
                items.AddRange(page.ToolbarItems);
            return items;
        }

        static void SyncToolbar()
        {
            var toolbar = (CrossCurrentActivity.Current.Activity as FormsAppCompatActivity)?.Toolbar;
            if (toolbar == null)
                return;
            var menu = (Toolbar.ToolbarMenu)toolbar.Menu;
            var titles = ToolbarItems(_shown).Select(i => i.Text).ToList();
            if (menu.Items.Select(i => i.TitleFormatted).SequenceEqual(titles))
                return;
            menu.Items.Clear();
            menu.Items.AddRange(titles.Select(t => new Toolbar.ToolbarMenuItem { TitleFormatted = t }));
        }

        public static Toolbar.ToolbarMenuItem MenuItem(int index)
        {
            var toolbar = (CrossCurrentActivity.Current.Activity as FormsAppCompatActivity)?.Toolbar;
            var items = ((Toolbar.ToolbarMenu)toolbar?.Menu)?.Items;
            return items != null && index < items.Count ? items[index] : null;
        }
    }
}
