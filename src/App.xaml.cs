/*
 * Sets up the application at launch: starts App Center analytics and crash reporting, makes the
 * Android window resize for the soft keyboard, restores the saved primary colour and picks the
 * first page. A non-empty tenantName preference sends the user straight to MainPage; otherwise
 * TenantInputPage collects the company ID first. Both pages sit in a NavigationPage whose bar uses
 * PrimaryColor.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Essentials;

namespace ElveNix
{
    public partial class App : Xamarin.Forms.Application
    {
        public static Version version = new Version("1.2.0.0");
        public const string DefaultMeldeviaColor = "333333";
        /// <summary>
        /// Holds a hex colour without a leading '#'; pages pass it to Color.FromHex to tint
        /// navigation bars and placeholders.
        /// </summary>
        public static string PrimaryColor { get; set; } = DefaultMeldeviaColor;
        public App()
        {
            InitializeComponent();

            AppCenter.Start("00000000-0000-0000-0000-000000000000",
                  typeof(Analytics), typeof(Crashes));
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, WindowSoftInputModeAdjust.Resize);

            // The first run seeds the persisted Properties dictionary with the default, so the
            // read below always finds the key and later runs restore the stored value.
            if (!Current.Properties.ContainsKey("PrimaryColor"))
            {
                Current.Properties["PrimaryColor"] = PrimaryColor;
            }
            PrimaryColor = Current.Properties["PrimaryColor"].ToString();

            if (!string.IsNullOrEmpty(Preferences.Get("tenantName", "")))
            {
                Current.MainPage = new NavigationPage(new MainPage())
                {
                    BarTextColor = Color.White,
                    BarBackgroundColor = Color.FromHex(PrimaryColor)
            };
            }
            else
            {
                MainPage = new NavigationPage(new TenantInputPage())
                {
                    BarTextColor = Color.White,
                    BarBackgroundColor = Color.FromHex(PrimaryColor)
                };
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
