/*
 * Shows the patient's history list, using the view model that the XAML binding context supplies.
 * OnAppearing fetches the history behind a loader when the view model's HasScreenLoaded flag is
 * false. Tapping a row pushes a detail page for that record.
 */
using Sydavex.services;
using Sydavex.ViewModels;
using Refit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.Patient.HealthProfile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HistoryList : BasePage
	{
		HistoryListViewModel _vm;
		public HistoryList()
		{
			try
			{
				InitializeComponent();
				_vm = (HistoryListViewModel)BindingContext;
				_vm.PageTitle = "History";
                _vm.HasScreenLoaded = false;
            }
			catch (Exception ex)
			{
				LogException(ex, "History list", "Constructor");
			}
		}

		protected async void OnItemTabbed(object sender, ItemTappedEventArgs e)
		{
			try
			{
				var selectedItem = (e.Item as Models.History);
				var listView = ((ListView)sender);
				// Resetting SelectedItem clears the row's selection highlight.
				listView.SelectedItem = null;

				await Navigation.PushAsync(new HistoryDetail(selectedItem.EhrHistoryId, selectedItem.UserInd == true));
			}catch (Exception ex)
			{
				HideLoader();
				await HandleAsyncException(ex, "History","item tabbed event");
			}
		}

		protected override async void OnAppearing()
		{
			try
			{
				// If this page is at the top of the navigation stack, the history is marked as not
				// loaded so that it is fetched.
				if (Id == Navigation.NavigationStack[Navigation.NavigationStack.Count-1].Id)
				{
					_vm.HasScreenLoaded = false;
				}
				else
				{
					_vm.HasScreenLoaded = true;
				}
				// IsRedirectingBack forces one reload, then resets itself.
				if (_vm.IsRedirectingBack)
				{
					_vm.HasScreenLoaded = false;
					_vm.IsRedirectingBack = false;
				}

				if (!_vm.HasScreenLoaded)
				{
					ShowLoader();
					// A PersonId that is not a GUID makes Guid.Parse throw, which the general
					// catch handles.
					await _vm.GetHistory(Settings.Token, Guid.Parse(Settings.PersonId));
					HideLoader();
					_vm.HasScreenLoaded = true;
				}

			}catch(ApiException ex)
				{
				HideLoader();
				// A 401 goes to HandleAPIException, while any other status is logged and shown as
				// a toast.
				if ((int)ex.StatusCode != 401)
				{
					LogException(ex, "History", "on item appearing get all history api call");
					ShowToast();
				}
				else
				{
					HandleAPIException((int)ex.StatusCode);
				}
			}
			catch (Exception ex)
			{
				HideLoader();
				await HandleAsyncException(ex, "History","listview on appearing");
			}
		}

	}
}
