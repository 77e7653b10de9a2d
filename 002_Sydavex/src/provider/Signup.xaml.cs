/*
 * Runs the provider sign-up page. The constructor builds a view model whose validation and sign-up
 * commands call back into this page, makes it the binding context, and wires taps on the terms and
 * privacy labels to push those pages. On first appearance, OnAppearing starts GetMasterData in the
 * background behind a loader and adds a Cancel toolbar item whose placement depends on the
 * platform. The picker handlers copy the chosen ids and codes into the view model. Sign-up reads
 * those values into a RegisterModel and posts it through the API; on success the main page is
 * replaced with the login screen.
 */
using GalaSoft.MvvmLight.Ioc;
using Sydavex.CustomRendrer;
using Sydavex.Models;
using Sydavex.provider;
using Sydavex.services;
using Sydavex.ViewModels;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Signup : ResizeKeyboardPage
	{
		private SignUpViewModel _vm;
		/// <summary>
		/// Set as soon as the background load is started, not when it finishes, so any later
		/// appearance takes the branch that only hides the loader.
		/// </summary>
		private bool isDataLoaded;


		public Signup()
		{
			try
			{
				InitializeComponent();
				// The commands point at methods of this page, so buttons bound to them in XAML run
				// page code that reads the same view model instance.
				this._vm = new SignUpViewModel
				{
					ShowValidationErrorsCommand = new GalaSoft.MvvmLight.Command.RelayCommand(ShowValidationErrors),
					SignUpCommand = new GalaSoft.MvvmLight.Command.RelayCommand(btnSignUp_Clicked),
					IsBusy = false,
					APIToRun = 3,
					HasAPIRun = false
				};
				// Starts empty so OnAppearing can use its count to add the Cancel item only once.
				this.LeftToolbarItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>();
				// Setting the binding context
				this.BindingContext = _vm;

				TapGestureRecognizer termsGesture = new TapGestureRecognizer();
				termsGesture.Tapped += (s, e) =>
				{
					TermsAndConditions_Tabbed();
				};
				lblTermsAndConditions.GestureRecognizers.Add(termsGesture);


				TapGestureRecognizer privacyGesture = new TapGestureRecognizer();
				privacyGesture.Tapped += (s, e) =>
				{
					PrivacyPolicy_Tabbed();
				};
				lblPrivacyPolicy.GestureRecognizers.Add(privacyGesture);
			}
			catch (Exception ex)
			{
				// If setup fails partway, the page may lack its binding context or gestures; the
				// error is logged and the user sees a toast.
				HideLoader();
				this.LogException(ex, "sign-up", "contructor");
				ShowToast();
			}

		}

		protected async override void OnAppearing()
		{
			if (!this.isDataLoaded)
			{
				// Not awaited, so OnAppearing returns at once. ContinueWith has no options, so
				// HideLoader runs whether GetMasterData completes or throws.
				Task.Run(async () =>
				{
					this.ShowLoader();
					await GetMasterData();
				}).ContinueWith(_ =>
				{
					this.HideLoader();
				});
				this.isDataLoaded = true;
			}
			else
				HideLoader();
			if (LeftToolbarItems.Count == 0)
			{
				var cancelToolBarItem = new ToolbarItem
				{
					Text = "Cancel",
					Priority = 1,
					Order = ToolbarItemOrder.Primary
				};
				// Closes the modal page first, then replaces the whole main page with a fresh
				// login screen.
				cancelToolBarItem.Command = new Command(async (r) =>
				{
					await this.Navigation.PopModalAsync();
					Xamarin.Forms.Application.Current.MainPage = new LoginScreen(null);
				});
				// On iOS the item goes into LeftToolbarItems. Elsewhere it goes into ToolbarItems,
				// and LeftToolbarItems stays empty, so the ToolbarItems count check below is what
				// stops a second copy on later appearances.
				if (Xamarin.Forms.Device.RuntimePlatform != Device.iOS)
				{
					if (ToolbarItems.Count == 0)
					{
						this.ToolbarItems.Add(cancelToolBarItem);
					}
				}
				else
				{
					LeftToolbarItems.Add(cancelToolBarItem);
				}
			}

			// Capitalize-word keyboard flags are set only when not running on iOS.
			if (Device.RuntimePlatform != Device.iOS)
			{
				// Set keypad dynamically to capitalize each word
				KeyboardStyle.SetKeyboardFlags(txtFullName, KeyboardFlags.CapitalizeWord.ToString());
				KeyboardStyle.SetKeyboardFlags(txtFirstName, KeyboardFlags.CapitalizeWord.ToString());
				KeyboardStyle.SetKeyboardFlags(txtLastName, KeyboardFlags.CapitalizeWord.ToString());
				KeyboardStyle.SetKeyboardFlags(txtStreetAddress, KeyboardFlags.CapitalizeWord.ToString());
				KeyboardStyle.SetKeyboardFlags(txtCity, KeyboardFlags.CapitalizeWord.ToString());
			}
		}
		private async void btnSignUp_Clicked()
		{
			try
			{
				// When offline, only an alert is shown; the loader is never started.
				if (CrossConnectivity.Current.IsConnected == true)
				{
					ShowLoader();
					ISydavexApi sydavex = App.SydavexApi;
					var user = new RegisterModel
					{
						ProviderName = this._vm.ProviderFullName,
						SpecialtyTypeId = this._vm.SelectedSpecialtyTypeId,
						FirstName = this._vm.FirstName,
						LastName = this._vm.LastName,
						Email = this._vm.Email,
						VerificationTypeId = this._vm.SelectedVerificationTypeId,
						VerificationValue = this._vm.VerificationValue,
						Address = new RegisterAddress
						{
							City = this._vm.City,
							State = this._vm.SelectedStateCode,
							StreetAddress1 = this._vm.StreetAddress,
							Zip = this._vm.Zip
						},
						Phone = this._vm.Phone,
						Password = this._vm.Password,
						ConfirmPassword = this._vm.ConfirmPassword,
						NPI = this._vm.NPI
					};
					// Refit raises ApiException for a non-success status, which the first catch
					// handles. A null result would throw here and reach the general catch.
					RegisterResponseModel signUpResult = await sydavex.AddProvider(Sydavex.services.Settings.Token, user);
					// On failure the message is shown and the user stays on the form to correct
					// it.
					if (signUpResult.IsSuccess)
					{
						HideLoader();
						await DisplayAlert(Sydavex.services.Settings.DisplayAlertTitle, signUpResult.Message, "OK");
						Xamarin.Forms.Application.Current.MainPage = new LoginScreen(null);
					}
					else
					{
						HideLoader();
						await DisplayAlert(Sydavex.services.Settings.DisplayAlertTitle, signUpResult.Message, "OK");
					}

				}
				else
				{
					await DisplayAlert(Sydavex.services.Settings.DisplayAlertTitle, "Please check your Internet connectivity", "Continue");
				}
			}
			catch (Refit.ApiException apiException)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(apiException, new Dictionary<string, string> { { "screen", "sign up" }, { "error", "btnSignUp_Clicked event" } });
				HideLoader();
				// The error body is parsed as an Error; field-level model errors take priority,
				// and only when none exist is error_description shown.
				// A body that is empty or not JSON gives the generic message.
				Error response = Error.Parse(apiException.Content);
				// Model errors are used only when the list exists and its first entry is not null.
				if (response?.modelErrors != null && response.modelErrors.FirstOrDefault() != null)
				{
					var errors = Format(response.modelErrors);
					await DisplayAlert(Sydavex.services.Settings.DisplayAlertTitle, errors, "Continue");
				}
				else
				{
					await DisplayAlert(Sydavex.services.Settings.DisplayAlertTitle, response?.error_description ?? "An error has occured.Please try again later.", "Continue");
				}

			}
			catch (Exception ex)
			{
				// Catches everything except API errors, including failures while building the
				// request.
				HideLoader();
				await this.HandleAsyncException(ex, "sign up", "btnSignUp_Clicked event");
			}
		}
		/// <summary>
		/// An index of -1 means nothing is selected, so no id is written. If an item is not a
		/// SpecialityTypes, the cast throws and the error is logged with a toast.
		/// </summary>
		private void OnSpecialtySelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				Picker picker = (Picker)sender;
				int selectedIndex = picker.SelectedIndex;

				if (selectedIndex != -1)
				{
					var item = (SpecialityTypes)picker.ItemsSource[selectedIndex];
					if (item != null)
					{
						_vm.SelectedSpecialtyTypeId = item.SpecialtyId;
					}
				}
			}
			catch (Exception ex)
			{
				this.LogException(ex, "sign-up", "speciality selected index changed event");
				ShowToast();
			}
		}

		/// <summary>
		/// Works like the specialty handler but stores the state code that becomes Address.State in
		/// the sign-up request.
		/// </summary>
		private void OnStateSelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				Picker picker = (Picker)sender;
				int selectedIndex = picker.SelectedIndex;
				if (selectedIndex != -1)
				{
					var item = (States)picker.ItemsSource[selectedIndex];
					if (item != null)
					{
						_vm.SelectedStateCode = item.StateCode;
					}
				}
			}
			catch (Exception ex)
			{
				this.LogException(ex, "sign-up", "state selected index changed event");
				ShowToast();
			}
		}

		/// <summary>
		/// Stores the verification type id that is sent with VerificationValue when the user signs
		/// up.
		/// </summary>
		private void OnVerificationTypeSelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				Picker picker = (Picker)sender;
				int selectedIndex = picker.SelectedIndex;

				if (selectedIndex != -1)
				{
					var item = (VerificationType)picker.ItemsSource[selectedIndex];
					if (item != null)
					{
						_vm.SelectedVerificationTypeId = item.VerificationTypeId;
					}
				}
			}
			catch (Exception ex)
			{
				this.LogException(ex, "sign-up", "verification selected index changed event");
				ShowToast();
			}
		}

		/// <summary>
		/// Unlike the toolbar Cancel command, this does not pop a modal page first; it replaces the
		/// main page directly.
		/// </summary>
		private void Cancelbtn_Clicked(object sender, EventArgs e)
		{
			try
			{
				Xamarin.Forms.Application.Current.MainPage = new LoginScreen(null);
			}
			catch (Exception ex)
			{
				this.LogException(ex, "sign-up", "Cancelbtn_Clicked event");
				ShowToast();
			}
		}

		/// <summary>
		/// The method is async void, so exceptions from the push are caught here; nothing awaits
		/// this call.
		/// </summary>
		public async void PrivacyPolicy_Tabbed()
		{
			try
			{
				await Navigation.PushAsync(new PrivacyPolicy(), true);
			}
			catch (Exception ex)
			{
				this.LogException(ex, "sign-up", "PrivacyPolicy_Tabbed event");
				ShowToast();
			}
		}

		public async void TermsAndConditions_Tabbed()
		{
			try
			{
				await Navigation.PushAsync(new TermsAndConditions(), true);
			}
			catch (Exception ex)
			{
				this.LogException(ex, "sign-up", "TermsAndConditions_Tabbed event");
				ShowToast();
			}
		}
	}
}
