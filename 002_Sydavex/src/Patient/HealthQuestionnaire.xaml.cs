/*
 * Shows the health questionnaire menu and opens one questionnaire section per tapped row. The
 * constructor builds the XAML, takes the view model that the XAML set as BindingContext, and marks
 * the screen as not yet loaded. A tap clears the row selection, then maps the row's MenuId to a
 * QuestionnaireType and pushes a new Questionnaire page for it. Failures in the constructor are
 * logged and shown as a toast, and failures on tap are passed to the async exception handler.
 */
using Sydavex.Models;
using Sydavex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using XLabs.Forms.Mvvm;
using Sydavex.Helpers;
namespace Sydavex.Patient
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HealthQuestionnaire : BasePage
    {
        /// <summary>
        /// Holds the BindingContext cast from the constructor and stays null if that step fails.
        /// </summary>
        HealthQuestionnaireViewModel vm;

        public HealthQuestionnaire()
        {
            try
            {
                InitializeComponent();
                // Must follow InitializeComponent, since the BindingContext comes from the XAML;
                // if none is set, vm is null and the next line throws into the catch.
                vm = (HealthQuestionnaireViewModel)this.BindingContext;

                vm.HasScreenLoaded = false;
            }
            catch (Exception ex)
            {
                this.LogException(ex, "health questionnaire", "constructor");
                this.ShowToast();
            }

        }

        private async void lstMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as Sydavex.Models.ListItem;
                var listView = (ListView)sender;

                // Clearing the selection removes the row highlight, so the same row can be tapped
                // again.
                listView.SelectedItem = null;
                // MenuId picks the section, so 4 opens Nutrition; an id outside 1 to 7 matches no
                // case and nothing opens.
                switch (item.MenuId)
                {
                    case 1:
                        await Navigation.PushAsync(new Questionnaire(QuestionnaireType.Aboutyou));
                        break;
                    case 2:
                        await Navigation.PushAsync(new Questionnaire(QuestionnaireType.Conditions));
                        break;
                    case 3:
                        await Navigation.PushAsync(new Questionnaire(QuestionnaireType.ScreeningAndExams));
                        break;
                    case 4:
                        await Navigation.PushAsync(new Questionnaire(QuestionnaireType.Nutrition));
                        break;
                    case 5:
                        await Navigation.PushAsync(new Questionnaire(QuestionnaireType.TobaccoAndAlcohol));
                        break;
                    case 6:
                        await Navigation.PushAsync(new Questionnaire(QuestionnaireType.Exercice));
                        break;
                    case 7:
                        await Navigation.PushAsync(new Questionnaire(QuestionnaireType.EmotionalHealth));
                        break;
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await this.HandleAsyncException(ex, "health questionnaire", "listview item tabbed event");
            }
        }

    }
}
