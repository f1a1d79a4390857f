/*
 * Collects and checks a company ID before the main page can open. Each keystroke starts an
 * asynchronous lookup through TenantUtil.checkName. The page shows a success image, green text and
 * an enabled OK button only when the lookup for the latest text succeeds. Pressing OK or
 * completing the entry stores the tenant name and the licence portal's URL in Preferences, then
 * replaces the app's main page with MainPage.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TenantInputPage : ContentPage
    {
        /// <summary>
        /// Created at field initialisation so the constructor and both handlers share this one
        /// instance; it stays disabled until a name validates.
        /// </summary>
        Button buttonOK = new Button
        {
            Text = "OK",
        };

        Image successImage;
        Entry tenantEntry;
        /// <summary>
        /// Lower-cased text of the latest edit; it lets a slow lookup tell whether newer input has
        /// replaced it.
        /// </summary>
        string mostRecentCompanyCode = "";

        public TenantInputPage()
        {
            InitializeComponent();

            Utilities u = new Utilities();

            Title = "Lets get started";
            var stack = new StackLayout { Padding = new Thickness(25, 25, 25, 200) };

            Label resourceNameLabel = new Label
            {
                Text = "",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center
            };

            var stackHorisontal = new StackLayout { Orientation = StackOrientation.Horizontal };

            tenantEntry = new Entry
            {
                Placeholder = "Enter Company ID here",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White

            };

            tenantEntry.PlaceholderColor = Color.FromHex(App.PrimaryColor);
            tenantEntry.TextChanged += tenantEntry_TextChanged;
            // Pressing return in the entry goes through the same handler, which does nothing
            // unless the button is enabled.
            tenantEntry.Completed += (sender, e) =>
                buttonOK_Clicked(null, null);

            var validName = Xamarin.Forms.ImageSource.FromResource(u.ReturnResourcePath("success.png"), GetType());

            buttonOK.IsEnabled = false;
            var buttonClear = new Button
            {
                Text = "Clear",
            };

            

            successImage = new Image { Source = validName,
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center
            };
            successImage.IsVisible = false;

            buttonOK.Clicked += buttonOK_Clicked;

            var mainStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };

            mainStack.Children.Add(successImage);
            mainStack.Children.Add(resourceNameLabel);
            mainStack.Children.Add(tenantEntry);
            mainStack.Children.Add(buttonOK);
            mainStack.Children.Add(resourceNameLabel);
            Content = new ScrollView { Content = mainStack };


        }

        async void buttonOK_Clicked(object sender, System.EventArgs e)
        {
            if (buttonOK.IsEnabled)
            {
                // The name is stored as typed. The URL may come back empty for names matched only
                // in TenantUtil's built-in list; TenantUtil.getUrl treats an empty stored URL as
                // missing and falls back to that list.
                Preferences.Set("tenantName", tenantEntry.Text);
                Preferences.Set("mobileAppUrl", await TenantUtil.GetMobileAppUrlFromLicensePortalAsync(tenantEntry.Text));
                Application.Current.MainPage = new NavigationPage(new MainPage())
                {
                    BarTextColor = Color.White,
                    BarBackgroundColor = Color.FromHex(App.PrimaryColor)
                };
            }
        }

        async void tenantEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string thisCompanyCode = e.NewTextValue.ToLower();
            mostRecentCompanyCode = thisCompanyCode;
            // The controls reset to the invalid state before the await, so an earlier success
            // never shows while a new check is running.
            buttonOK.IsEnabled = false;
            successImage.IsVisible = false;
            ((Entry)sender).TextColor = Color.Red;
            // A lookup that finishes after newer input is ignored: typing 'ab' then 'abc' sets the
            // field to 'abc', so when the 'ab' check returns true the comparison fails and the
            // controls stay as they are.
            if (await TenantUtil.checkName(thisCompanyCode) && mostRecentCompanyCode == thisCompanyCode)
            {
                buttonOK.IsEnabled = true;
                successImage.IsVisible = true;
                ((Entry)sender).TextColor = Color.Green;
                buttonOK.Focus();
            }
        }
        private void bs(object sender, EventArgs e)
        {
            buttonOK_Clicked(null, null);
        }
    }
}
