/*
 * Shows one file full screen on a black page. Content whose trimmed file name ends in xml or txt
 * is drawn as white text, and other content is decoded from base64 into an image. Either one goes
 * into a zoomable container under a top bar that holds a back button and the file name. A tap
 * toggles that bar, and the pan recognizer is attached only while the bar is hidden. Size changes,
 * pans and pinches share the offset, scale and size fields, and each gesture's end writes the
 * final translation back to xOffset and yOffset so the next gesture starts from there.
 */
using System;
using System.IO;
using Sydavex.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.Patient.HealthProfile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageFileView : ContentPage
	{
		/// <summary>
		/// xOffset and yOffset hold the content's translation as of the last completed gesture or
		/// size change; a running pan adds its totals to them.
		/// </summary>
		private double xOffset;
        private double yOffset;
        /// <summary>
        /// Unscaled size of the content, found by dividing its laid-out size by its current Scale,
        /// and used for the pan bounds.
        /// </summary>
        private double originalWidth;
        private double originalHeight;
        /// <summary>
        /// Page size at the last allocation that changed it; OnSizeAllocated compares against these
        /// to skip identical allocations.
        /// </summary>
        private double ScreenWidth;
        private double ScreenHeight;
		/// <summary>
		/// Kept in a field so that ShowEverything can add and remove the same recognizer instance.
		/// </summary>
		private PanGestureRecognizer panGesture;

		private bool showEverything = false;
		private Button backButton;
		private BoxView topBox;
		private ContentView imageContainer;
		private Label indexLabel;
		private AbsoluteLayout absoluteLayout;

		public ImageFileView (string content,string FileName)
		{


			NavigationPage.SetHasNavigationBar(this, false);
			imageContainer = new ZoomContentView(){Margin = new Thickness(5,50,5,0)};
			// Only the ending of the trimmed name decides between text and image, compared with
			// its case kept.
			if (!FileName.Trim().EndsWith("xml") && !FileName.Trim().EndsWith("txt")) {
				
				// The stream factory decodes the base64 text whenever the image source opens it;
				// no stream is built for null or empty content.
				var source = 
					(!string.IsNullOrEmpty(content))
						? ImageSource.FromStream(
							() => new MemoryStream(Convert.FromBase64String(content)))
						: string.Empty;

				var  zoomImage = new ZoomImage(){ HorizontalOptions= LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                    Aspect = Aspect.AspectFill, 
                    Source = source};
				zoomImage.sendGesture(imageContainer);
				imageContainer.Content = zoomImage;
			} else {
				// The division is decimal, so the size falls smoothly: 2250 characters give 11.5,
				// 3000 give 10, and 7000 or more reach the floor of 2.
				var zoomLabel = new ZoomLabel(){ Text=content, HorizontalOptions= LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,

					TextColor=Color.White,
					// The size shrinks by one per 500 characters past 2000, down to 2.
					FontSize = (content.Length > 2000) ? Math.Max(2, Convert.ToDouble( 12- ((content.Length- 2000)/500m))):12};
				
				zoomLabel.sendGesture(imageContainer);
				imageContainer.Content = zoomLabel;
			}

			TapGestureRecognizer tap = new TapGestureRecognizer ();
			tap.Tapped += OnTapped;
			// A tap anywhere on the container toggles ShowEverything.
			imageContainer.GestureRecognizers.Add (tap);

			panGesture = new PanGestureRecognizer ();
			panGesture.PanUpdated += OnPanUpdated;

			absoluteLayout = new AbsoluteLayout {
				BackgroundColor = Color.Black,
			};


			backButton = new Button {
				Text = "Back",
				BackgroundColor = Color.FromHex("#00aeef"),
				WidthRequest = 80,
				HeightRequest = 40,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
			};
			// Runs the page's back handler, discarding its result, then pops this page off the
			// navigation stack.
			backButton.Clicked += (sender, e) =>  
			{
				this.OnBackButtonPressed();
				Navigation.PopAsync();
			};


			indexLabel = new Label {
				Text = FileName,
				TextColor=Color.White,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			// The container is stretched proportionally over the whole layout; its top margin of
			// 50 keeps the content below the 50-unit top box.
			AbsoluteLayout.SetLayoutFlags(imageContainer, 
				AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(imageContainer, 
				new Rectangle(0, 0, 1, 1));
			absoluteLayout.Children.Add(imageContainer);

			topBox = new BoxView ();
			AbsoluteLayout.SetLayoutFlags(topBox, 
				AbsoluteLayoutFlags.WidthProportional);
			AbsoluteLayout.SetLayoutBounds(topBox, 
				new Rectangle(0, 0, 1, 50));
			// Children added after the container are drawn over it, so the bar, button and label
			// sit on top of the content.
			absoluteLayout.Children.Add(topBox);
		                                 
			AbsoluteLayout.SetLayoutFlags(backButton, 
				AbsoluteLayoutFlags.None);
			AbsoluteLayout.SetLayoutBounds(backButton, 
				new Rectangle(0f, 15, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			absoluteLayout.Children.Add(backButton);
			                                 
			AbsoluteLayout.SetLayoutFlags(indexLabel, 
				AbsoluteLayoutFlags.XProportional);
			AbsoluteLayout.SetLayoutBounds(indexLabel, 
				new Rectangle(0.5, 20, AbsoluteLayout.AutoSize,AbsoluteLayout.AutoSize));
			absoluteLayout.Children.Add(indexLabel);

			Content = absoluteLayout;
		}
		/// <summary>
		/// currentScale is the zoom applied to the content; startScale is the Scale captured when a
		/// pinch starts.
		/// </summary>
		double currentScale = 1;
        double startScale = 1;
        
        protected override void OnAppearing()
        {
            // Setting this to true shows the bar and removes the pan recognizer, so the page opens
            // with the bar visible and panning off.
            ShowEverything = true;
            base.OnAppearing();
        }

		protected override bool OnBackButtonPressed()
       	{
			return base.OnBackButtonPressed();          
        }
		

		protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Cached values are refreshed only when the page size actually changes.
            if (ScreenWidth != width || ScreenHeight != height)
            {
                // Forcing layout first makes the content's Width and Height reflect the new size
                // before they are read.
                absoluteLayout.ForceLayout();
                originalWidth = imageContainer.Content.Width / imageContainer.Content.Scale;
                originalHeight = imageContainer.Content.Height / imageContainer.Content.Scale;

                ScreenWidth = width;
                ScreenHeight = height;

                xOffset = imageContainer.Content.TranslationX;
                yOffset = imageContainer.Content.TranslationY;

                currentScale = imageContainer.Content.Scale;
            }           
        }

		private void OnTapped (object sender, EventArgs e)
		{
			ShowEverything = !ShowEverything;
		}

		public bool ShowEverything {
			get { return showEverything; }
			set {
				// The early return keeps the pan recognizer from being added twice when the same
				// value is set again.
				if (showEverything == value)
					return;
				showEverything = value;

				backButton.IsVisible = showEverything;
                topBox.IsVisible = showEverything;
                indexLabel.IsVisible = showEverything;

                // Panning is enabled only while the bar is hidden.
                if (!showEverything)
                {
					imageContainer.GestureRecognizers.Add (panGesture);

                }
				else
				{
					imageContainer.GestureRecognizers.Remove (panGesture);
				}
			}
		}

		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
			// The sender is the container the recognizer is attached to, and it is the container's
			// Content that gets moved.
			var contentView = (ContentView)sender;

            // At scale 1 nothing is dragged.
            if (currentScale == 1)
                return;

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    var newXOffset = xOffset + e.TotalX;
                    var newYOffset = yOffset + e.TotalY;
                    // A zero-length animation moves the content at once, following the finger from
                    // the offset saved at the last gesture.
                    contentView.Content.TranslateTo(newXOffset, newYOffset, 0, Easing.Linear);
                    break;
                case GestureStatus.Completed:
                    //Get the offsets
                    xOffset = contentView.Content.TranslationX;
                    yOffset = contentView.Content.TranslationY;

                    //Get the distance from the center (if something is cenetered)
                    if (originalWidth * currentScale < ScreenWidth && ScreenWidth > ScreenHeight)
                    {
                        // In landscape, content narrower than the screen is centred: a width of
                        // 200 at scale 1.5 on an 800-wide screen gives (800-300)/2 = 250, minus
                        // the content's X.
                        xOffset = ((ScreenWidth - originalWidth * currentScale) / 2) - contentView.Content.X;
                    }
                    else
                    {
                        // Otherwise the offset stays between 0 and minus the overflow. A width of
                        // 400 at scale 2 on a 400-wide screen allows -400 to 0, so a drop at 50
                        // snaps to 0.
                        xOffset = Math.Max(
                            Math.Min(0, xOffset),
                            -Math.Abs((originalWidth * currentScale) - ScreenWidth));

                    }
                    if (originalHeight * currentScale < ScreenHeight && ScreenHeight > ScreenWidth)
                    {
                        yOffset = ((ScreenHeight - originalHeight * currentScale) / 2) - contentView.Content.Y;
                    }
                    else
                    {
                        // Vertically, the upper bound is (originalHeight - ScreenHeight)/2. A
                        // height of 600 at scale 2 on an 800-high screen gives the range -500 to
                        // -100.
                        yOffset = Math.Max(Math.Min((originalHeight - ScreenHeight) / 2, yOffset),
                            -Math.Abs((originalHeight * currentScale - ScreenHeight) - ((originalHeight - ScreenHeight) / 2)));
                    }
					// Settles on the bounded offset with a 500 ms bounce.
					contentView.Content.TranslateTo(xOffset, yOffset, 500, Easing.BounceOut);
                    break;
            }
        }

		void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
			ContentView contentView = (ContentView)sender;
            if (e.Status == GestureStatus.Started)
            {
                startScale = contentView.Content.Scale;
                // Top-left anchors make Scale grow from the corner, and the translation below then
                // moves the point under the fingers back into place.
                contentView.Content.AnchorX = 0;
                contentView.Content.AnchorY = 0;
            }

            if (e.Status == GestureStatus.Running)
            {
                // Calculate the scale factor to be applied.
                currentScale += (e.Scale - 1) * startScale;
                // The zoom never goes below 1.
                currentScale = Math.Max(1, currentScale);

                // renderedX and renderedY give the content's left and top edges as fractions of
                // the page size. deltaX and deltaY convert page fractions into fractions of the
                // content scaled by startScale.
                double renderedX = (contentView.Content.X + xOffset) / Width;
                double deltaX = Width / (contentView.Content.Width * startScale);

                double renderedY = (contentView.Content.Y + yOffset) / Height;
                double deltaY = Height / (contentView.Content.Height * startScale);


                // targetX and targetY are the fraction of the content that lies under the pinch
                // origin.
                double targetX = (e.ScaleOrigin.X - renderedX) * deltaX;
                double targetY = (e.ScaleOrigin.Y - renderedY) * deltaY;

                // Calculate the transformed element pixel coordinates.
                double targetPanX = xOffset - targetX * contentView.Content.Width * (currentScale - startScale);
                double targetPanY = yOffset - targetY * contentView.Content.Height * (currentScale - startScale);

                // Apply translation based on the change in origin.
				contentView.Content.TranslationX = targetPanX.Clamp(-contentView.Content.Width * (currentScale - 1), 0);
				// Bounded like X, from minus the content height times (currentScale - 1) up to 0,
				// so content 400 high at scale 2 can shift from -400 to 0.
				contentView.Content.TranslationY = targetPanY.Clamp(-contentView.Content.Height * (currentScale - 1), 0);

                // Apply scale factor
				contentView.Content.Scale = currentScale;


            }

            if (e.Status == GestureStatus.Completed)
            {

                // Saving the final translation lets the next pan or pinch start from where this
                // one ended.
                xOffset = contentView.Content.TranslationX;
                yOffset = contentView.Content.TranslationY;


            }
	    }


	}
}
