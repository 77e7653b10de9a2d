/*
 * Runs a paged patient search by name and date of birth through the PatientListViewModel held in
 * the page's binding context. The first appearance loads page 1, and the next page is fetched when
 * the last row scrolls into view and every page so far came back full. Tapping a row stores its
 * PersonId in Settings, then opens a detail request modal for network patients or the profile page
 * otherwise. A "RedirectingBackToPatientList" message reopens the profile of the last tapped
 * patient.
 */
using Sydavex.services;
using Sydavex.ViewModels;
using Sydavex.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Refit;
using System.Threading.Tasks;
using Sydavex.Helpers;

namespace Sydavex.provider
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PatientsList : BasePage
	{
		PatientListViewModel _vm;

		public PatientsList (string patientName, string patientDob)
		{
			try
			{
				InitializeComponent();

				// The XAML must set BindingContext to a PatientListViewModel, or this cast throws
				// and the catch shows a toast.
				_vm = (PatientListViewModel)this.BindingContext;
				// LoadScreen makes OnAppearing search only once, not each time the user comes back
				// to this page.
				_vm.LoadScreen = true;
				_vm.SelectedPatient = null;
				_vm.PatientName = patientName;
				_vm.PatientDob = patientDob;

				MessagingCenter.Subscribe<App>(this, "RedirectingBackToPatientList", async(sender) => {
					try
					{
						// SelectedPatient stays null until a row is tapped, so a message before
						// that ends in the catch.
						Settings.PersonId = _vm.SelectedPatient.PersonId;
						await Navigation.PushAsync(new PatientProfile(), true);
					}
					catch (Exception ex)
					{
						LogException(ex, "Patient list page", "RedirectingBackToPatientList event");
					}
				});
			}
			catch (Exception ex)
			{
                LogException(ex, "patient list", "constructor");
                // display toast to the user
                ShowToast();
			}
		}

		protected override async void OnAppearing()
		{
			try
			{
				if (_vm.LoadScreen)
				{
					_vm.Page = 1;
					await SearchPatients();
					_vm.LoadScreen = false;
				}
			}
			catch (Exception ex)
			{
				HideLoader();
				await HandleAsyncException(ex, "patient list", "onAppearing event - SearchPatients api call");
			}
		}

		async void AssociatedPatient_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			try
			{
				if (_vm.PersonList.Count == 0)
				{
					return;
				}

				// More rows are asked for only when every page so far was full: with Page 2 and
				// PageSize 20, at least 40 items are needed.
				if (_vm.PersonList.Count >= _vm.Page * _vm.PageSize)
				{
					if (((Person)e.Item).PersonId == _vm.PersonList[_vm.PersonList.Count - 1].PersonId)
					{
						_vm.Page++;
						await SearchPatients();
					}
				}
			}
			catch (Exception ex)
			{
				HideLoader();
				await HandleAsyncException(ex, "patient list", "AssociatedPatient_ItemAppearing event - SearchPatients api call");
			}
		}

		private async void AssociatedPatient_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				Person person = e.Item as Person;

				((ListView)sender).SelectedItem = null;

				_vm.SelectedPatient = person;
				Settings.PersonId = person.PersonId;
				if (person.IsNetworkPatient)
				{
					// On Android a status bar colour message is sent and the modal is pushed bare;
					// other platforms wrap it in CustomNavigationPage.
					if (Device.RuntimePlatform == Device.Android)
					{
						MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "ChangeStatusBarColor");
						await Navigation.PushModalAsync(new PatientDetailRequest(person.FullName, person.DobText, person.GenderText));
					}
					else
					{
						await Navigation.PushModalAsync(new CustomNavigationPage(new PatientDetailRequest(person.FullName, person.DobText, person.GenderText)));
					}
				}
				else
				{
					await Navigation.PushAsync(new PatientProfile(), true);
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "patient list", "item tabbed");
                // display toast to the user
                ShowToast();
			}
		}

		private async Task SearchPatients()
		{
			try
			{             
                // The loader is shown and the search runs on a background thread, and the loader
                // is hidden only after the search finishes.
                await Task.Run(async () => {
                    ShowLoader();
                    await _vm.SearchPatients(_vm.PatientName, _vm.PatientDob, _vm.Page, _vm.PageSize);
                });
                HideLoader();
            }
			catch (ApiException aex)
			{
				HideLoader();
                var statusCode = (int)aex.StatusCode;
                // Unauthorized responses go to HandleAPIException; any other API error is logged
                // and a toast is shown.
                if (statusCode == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(statusCode);
                }
                else
                {
                    LogException(aex, "patient list", "SearchPatients api call");
                    // display toast to the user
                    ShowToast();
                }
			}
			catch (System.Exception ex)
			{
				HideLoader();
				await HandleAsyncException(ex, "patient list", "SearchPatients api call");
            }
        }
	}
}
