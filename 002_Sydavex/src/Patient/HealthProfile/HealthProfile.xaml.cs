/*
 * A Xamarin.Forms page that shows the health profile menu and opens a list page for each entry. It
 * takes its view model from the binding context and asks it to bind the menu items whenever the
 * page appears. A tap clears the row's selection and pushes the page chosen by the item's MenuId.
 * Errors in the constructor are logged and a toast is shown. Errors in the tap handler hide the
 * loader and go to the shared async exception handler.
 */
using Sydavex.Models;
using Sydavex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.Patient.HealthProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HealthProfile : BasePage
    {
        private HealthProfileViewModel _vm;

        public HealthProfile()
        {
            try
            {
                InitializeComponent();
                // The view model is read from the binding context after InitializeComponent has
                // applied the XAML, so this line must follow that call.
                _vm = (HealthProfileViewModel)BindingContext;
            }
            catch (System.Exception ex)
            {
                LogException(ex, "health profile", "constructor");
                ShowToast();
            }
        }

        protected override void OnAppearing()
        {
            // Runs each time the page is shown, including on return from a pushed list page, so
            // the items are bound again.
            _vm.BindItems();
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var menu = e.Item as ListItem;
                ((ListView)sender).SelectedItem = null;

                // Values outside 0 to 8 match no case, so such a tap pushes no page.
                switch (menu.MenuId)
                {
                    case 0:
                        await Navigation.PushAsync(new AllergyList());
                        break;
                    case 1:
                        await Navigation.PushAsync(new ConditionList());
                        break;
                    case 2:
                        await Navigation.PushAsync(new HistoryList());
                        break;
                    case 3:
                        await Navigation.PushAsync(new FileList());
                        break;
                    case 4:
                        await Navigation.PushAsync(new ImmunizationList());
                        break;
                    case 5:
                        await Navigation.PushAsync(new MeasurementList());
                        break;
                    case 6:
                        await Navigation.PushAsync(new MedicationList());
                        break;
                    case 7:
                        await Navigation.PushAsync(new ProcedureList());
                        break;
                    case 8:
                        await Navigation.PushAsync(new ResultList());
                        break;
                }
            }
            catch (System.Exception ex)
            {
                HideLoader();

                await HandleAsyncException(ex, "health profile", "item tabbed event");
            }
        }
    }
}
