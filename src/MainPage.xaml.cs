/*
 * Hosts the tenant web app in a hybrid web view and wires it to native navigation, toolbar and
 * bottom-bar controls. The page and the web app share state through
 * Application.Current.Properties: the web app sends "command:value" strings that
 * HybridWebViewAction stores there (per-tab URLs, bar order, visible buttons, colour), and the
 * bottom-bar tap handlers and Navigate read those keys back to choose what to load. Native-to-web
 * calls go through CallDeviceWithJS, with values quoted by ToJsString. Signing out wipes the
 * shared state and replaces the main page with the tenant input page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveNix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : ContentPage
	{
		double width = 0;
		double height = 0;
		/// <summary>
		/// Cached result of the version lookup; empty means no successful lookup yet on this page
		/// instance.
		/// </summary>
		private string _latestVersion = "";
		public MainPage()
		{
			InitializeComponent();
			
			// Clears per-tab URLs left by an earlier page or session, so Navigate falls back to
			// the default hash routes until the web app sends new ones.
			Application.Current.Properties.Remove("NavigationHomeUrl");
			Application.Current.Properties.Remove("NavigationNewsUrl");
			Application.Current.Properties.Remove("NavigationNoticeboardUrl");
			Application.Current.Properties.Remove("NavigationPeopleUrl");
			Application.Current.Properties.Remove("NavigationMenuUrl");

			// Every message the web app posts arrives here as a single string and is routed by
			// HybridWebViewAction.
			hybridWebView.RegisterAction(data =>
			{
				HybridWebViewAction(data);
			});
			this.Title = " ";
			this.ToolbarItems.Add(new ToolbarItem("Settings", "menu",
				async () => {
					var action = await this.DisplayActionSheet("", "Cancel", null, "Refresh", "Notification settings", "Sign out");
					if (action != null)
					{
						switch (action)
						{
							case "Cancel":
								break;
							case "Refresh":
								hybridWebView.CallDeviceWithJS("location.reload();");
								break;
							case "Notification settings":
								hybridWebView.CallDeviceWithJS("window.location.assign('#!/push')");
								break;
							// The device token is read before Properties.Clear, because clearing
							// removes it and the unregister call could no longer be sent.
							case "Sign out":
								
								//If tere is a deviceToken send signal to unregister
								if (Application.Current.Properties.ContainsKey("deviceToken")
								    && !String.IsNullOrEmpty(Application.Current.Properties["deviceToken"]?.ToString()))
								{
									var deviceTokenStr = Application.Current.Properties["deviceToken"]?.ToString();
									hybridWebView.CallDeviceWithJS("window.pushService.unregisterDevice(" + ToJsString(deviceTokenStr) + ");");
								}

								// Clean up tenant store
								Preferences.Set("tenantName", "");
								Preferences.Set("mobileAppUrl", "");
								
								// Clean up cache
								Application.Current.Properties.Clear();
								// PrimaryColor is written back right after the clear so the
								// restarted page and its navigation bar still have a colour.
								Application.Current.Properties["PrimaryColor"] = App.DefaultMeldeviaColor;
								App.PrimaryColor = App.DefaultMeldeviaColor;
								DependencyService.Get<INativeBridge>().ClearCache();
								DependencyService.Get<INativeBridge>().LogOut();
																
								// Restart 
								Application.Current.MainPage = new NavigationPage(new TenantInputPage())
								{
									BarTextColor = Color.White,
                        			BarBackgroundColor = Color.FromHex(App.PrimaryColor)
								};
								break;
						}
					}
				}));
			// The home button starts highlighted, matching the page the web view opens on.
			ResetOpacity();
			homeimage.Opacity = 1;
			// Restores the bar order and button visibility the web app last sent, so a recreated
			// page keeps its layout.
			if (Application.Current.Properties.ContainsKey("BottomSortOrder"))
			{
				SortStacks(Application.Current.Properties["BottomSortOrder"].ToString());
			}
			if (Application.Current.Properties.ContainsKey("EnabledBottomButtons"))
			{
				ToggleStacks(Application.Current.Properties["EnabledBottomButtons"].ToString());
			}

			bxLoadingSpinner.Color = Color.FromHex(App.PrimaryColor);
			
			// A one-shot redirect: the key is removed after use so later page instances do not
			// navigate there again.
			if (Application.Current.Properties.ContainsKey("forceNavigateToThisURL"))
			{
				hybridWebView.CallDeviceWithJS("window.location.href =" + ToJsString(Application.Current.Properties["forceNavigateToThisURL"]?.ToString()) + ";");
				Application.Current.Properties.Remove("forceNavigateToThisURL");
			}
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
			
		}

		protected override void OnSizeAllocated (double width, double height)
		{
				base.OnSizeAllocated (width, height);
			if (this.width != width ||
				this.height != height)
			{
				this.width = width;
				this.height = height;
				
			}
		}

		/// <summary>
		/// Fetches the latest published version only while the cache is empty, so a failed lookup
		/// is retried on the next appearance. Any exception, including a network error or an empty
		/// or malformed version string in the Version constructor, is swallowed and leaves the
		/// label as it was.
		/// </summary>
		protected override async void OnAppearing()
		{
			try
			{
				if (string.IsNullOrEmpty(_latestVersion))
				{
					HttpClient client = new HttpClient();
					var response = await client.GetAsync(TenantUtil.LicensePortalUrl + "/api/functions/getmobileappversion");
				
					string content = await response.Content.ReadAsStringAsync();
					_latestVersion = JsonConvert.DeserializeObject<string>(content);
				}
				
				newVersionLabel.IsVisible = new Version(_latestVersion) > App.version;
			}
			catch (Exception)
			{
				//To be ignored - can't check if there is a new app version
			}
		}

		/// <summary>
		/// Produces a JavaScript string literal with its quotes included, with non-ASCII characters
		/// escaped, so the value can be spliced straight into script. For example, null becomes ""
		/// and a value holding a quote comes out with that quote backslash-escaped.
		/// </summary>
		internal static string ToJsString(string value)
		{
			return JsonConvert.SerializeObject(value ?? "", new JsonSerializerSettings
			{
				StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
			});
		}

		/// <summary>
		/// Runs when the web app reports "appready". The token is only handed over when it exists
		/// and is non-empty.
		/// </summary>
		private void WebAppReady()
		{
			//Register device token
			if (Application.Current.Properties.ContainsKey("deviceToken")
			    && !String.IsNullOrEmpty(Application.Current.Properties["deviceToken"]?.ToString()))
			{
				hybridWebView.SendDeviceToken(Application.Current.Properties["deviceToken"].ToString());
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Whether the press counts as handled is left to the web view's GoBack result.
			return hybridWebView.GoBack();
		}

		public void InvokeBackButton()
		{
			hybridWebView.CallDeviceWithJS("window.history.back();");
		}

		private void HybridWebViewAction(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return;
			}
			// Prefixes are matched on a lower-cased copy, but each value is cut from the original
			// data, so titles, colours and URLs keep their case.
			switch (data.ToLower())
			{
				case "appready":
					WebAppReady();
					break;
				#region Manage title setContentTitle
				case string set1 when set1.StartsWith("settitle:"):
					{
						var title = data.Substring("settitle:".Length);
						Device.BeginInvokeOnMainThread(() =>
						{
							this.Title = title;
						});
						break;
					}
				#endregion
				#region Manage back button
				case string set1 when set1.StartsWith("disablebackbtn"):
					{
						MessagingCenter.Send(Application.Current, "SetBackButtonState", "Disabled");
						break;
					}
				case string set1 when set1.StartsWith("enablebackbtn"):
					{
						MessagingCenter.Send(Application.Current, "SetBackButtonState", "Enabled");
						break;
					}
				#endregion
				#region Manage setPrimaryColor
				// Accepts either a value Color.FromHex can read or "rgb(r, g, b)" with exactly one
				// space after each comma; for instance "rgb(0, 128, 255)" becomes the hex form of
				// that colour. Any other format is stored and applied unchanged.
				case string set2 when set2.StartsWith("setprimarycolor:"):
					{
						var color = data.Substring("setprimarycolor:".Length);

						//Convert from RGB to hex
						if (color.ToLower().StartsWith("rgb("))
						{
							var regex = new System.Text.RegularExpressions.Regex(@"rgb\((\d{1,3}), (\d{1,3}), (\d{1,3})\)");
							Match m = regex.Match(color);
							if (m.Success && m.Groups.Count > 3)
							{
								int.TryParse(m.Groups[1].Value, out var r);
								int.TryParse(m.Groups[2].Value, out var g);
								int.TryParse(m.Groups[3].Value, out var b);
								color = Color.FromRgb(r, g, b).ToHex();
							}

							
						}

						//Save prefs
						Application.Current.Properties["PrimaryColor"] = color;
						App.PrimaryColor = color;

						//Change color
						Device.BeginInvokeOnMainThread(() =>
						{
							((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(color);
						});
						break;
					}
				#endregion
				#region sethomeurl
				// A stored URL beginning with "#!" is later treated as a route relative to the
				// tenant base, and anything else as a full URL (see Navigate).
				case string set1 when set1.StartsWith("sethomeurl:"):
					{
						var url = data.Substring("sethomeurl:".Length);
						Application.Current.Properties["NavigationHomeUrl"] = url;
						break;
					}
				#endregion
				#region setnewsurl
				case string set1 when set1.StartsWith("setnewsurl:"):
					{
						var url = data.Substring("setnewsurl:".Length);
						Application.Current.Properties["NavigationNewsUrl"] = url;
						break;
					}
				#endregion
				#region setnoticeboardurl
				case string set1 when set1.StartsWith("setnoticeboardurl:"):
					{
						var url = data.Substring("setnoticeboardurl:".Length);
						Application.Current.Properties["NavigationNoticeboardUrl"] = url;
						break;
					}
				#endregion
				#region setpeopleurl
				case string set1 when set1.StartsWith("setpeopleurl:"):
					{
						var url = data.Substring("setpeopleurl:".Length);
						Application.Current.Properties["NavigationPeopleUrl"] = url;
						break;
					}
				#endregion
				#region setmenuurl
				case string set1 when set1.StartsWith("setmenuurl:"):
					{
						var url = data.Substring("setmenuurl:".Length);
						Application.Current.Properties["NavigationMenuUrl"] = url;
						break;
					}
				#endregion
				#region setbottomsortorder
				case string set1 when set1.StartsWith("setbottomsortorder:"):
					{
						var newSortOrder = data.Substring("setbottomsortorder:".Length);
						// Saving and reordering happen together on the main thread, because
						// SortStacks changes the layout's children.
						Device.BeginInvokeOnMainThread(() =>
						{
							Application.Current.Properties["BottomSortOrder"] = newSortOrder;
							SortStacks(newSortOrder);
						});
						break;
					}
				#endregion
				#region setenabledbottombuttons
				case string set1 when set1.StartsWith("setenabledbottombuttons:"):
				{
					var enabledBottomButtons = data.Substring("setenabledbottombuttons:".Length);
					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.Properties["EnabledBottomButtons"] = enabledBottomButtons;
						ToggleStacks(enabledBottomButtons);
					});
					break;
				}
				#endregion
				#region Manage activity indicator
				case string set1 when set1.StartsWith("showspinner:"):
					{
						// Toggled directly, unlike the cases above, with no main-thread dispatch.
						hybridWebView.IsLoading = true;
						break;
					}
				case string set1 when set1.StartsWith("hidespinner:"):
					{
						hybridWebView.IsLoading = false;
						break;
					}
				#endregion
			}
		}

		void ResetOpacity()
		{
			homeimage.Opacity = 0.5;
			newsimage.Opacity = 0.5;
			noticeboardimage.Opacity = 0.5;
			peopleimage.Opacity = 0.5;
			menuimage.Opacity = 0.5;
		}

		/// <summary>
		/// Each digit of order is the column for one button, in the sequence home, news,
		/// noticeboard, people, menu. With "21034" the keys are home 2, news 1, noticeboard 0,
		/// people 3, menu 4, so the loop moves the buttons to the end of the stack as noticeboard,
		/// news, home, people, menu. Digits must be distinct, because Dictionary.Add throws on a
		/// repeated key.
		/// </summary>
		private void SortStacks(string order = "01234")
		{

			
			var d = new Dictionary<int, ImageButton>();

			d.Add(GetColumn(order, 0), homeimage);
			d.Add(GetColumn(order, 1), newsimage);
			d.Add(GetColumn(order, 2), noticeboardimage);
			d.Add(GetColumn(order, 3), peopleimage);
			d.Add(GetColumn(order, 4), menuimage);


			foreach (var key in d.Keys.OrderBy(k => k))
			{
				// Remove then Add moves each button to the end, so after the loop the five buttons
				// sit last in ascending key order.
				bottomButtonsStack.Children.Remove(d[key]);
				bottomButtonsStack.Children.Add(d[key]);
			}
		}
		
		/// <summary>
		/// Each character switches one button, in the same sequence as SortStacks; "10111" hides
		/// only news.
		/// </summary>
		private void ToggleStacks(string enabledStacks = "11111")
		{
			
			homeimage.IsVisible = GetEnabled(enabledStacks, 0);
			newsimage.IsVisible = GetEnabled(enabledStacks, 1);
			noticeboardimage.IsVisible = GetEnabled(enabledStacks, 2);
			peopleimage.IsVisible = GetEnabled(enabledStacks, 3);
			menuimage.IsVisible = GetEnabled(enabledStacks, 4);
		}

		private bool GetEnabled(string enabledStacks, int position)
		{
			// A missing position, an empty string or a non-digit keeps the button visible; only
			// the digit 1 enables it, so "0" or "2" hides it.
			if (string.IsNullOrEmpty(enabledStacks) || enabledStacks.Length <= position)
			{
				return true;
			}
			if (int.TryParse(enabledStacks[position].ToString(), out int onOff))
			{
				return onOff == 1;
			}
			return true;
		}

		private int GetColumn(string order, int defaultOrder)
		{
			// An absent or non-digit character leaves the button in its own default column.
			if (string.IsNullOrEmpty(order) || order.Length <= defaultOrder)
			{
				return defaultOrder;
			}
			if (int.TryParse(order[defaultOrder].ToString(), out int i))
			{
				return i;
			}
			return defaultOrder;
		}


		public void ClickTapHome(object sender, EventArgs e)
		{
			ResetOpacity();
			homeimage.Opacity = 1;
			Navigate("NavigationHomeUrl", "");
		}
		
		public void ClickTapNews(object sender, EventArgs e)
		{
			ResetOpacity();
			newsimage.Opacity = 1;
			Navigate("NavigationNewsUrl", "news/latest");
		}
		
		public void ClickTapNoticeboard(object sender, EventArgs e)
		{
			ResetOpacity();
			noticeboardimage.Opacity = 1;
			Navigate("NavigationNoticeboardUrl", "noticeboard");
		}
		
		public void ClickTapPeople(object sender, EventArgs e)
		{
			ResetOpacity();
			peopleimage.Opacity = 1;
			Navigate("NavigationPeopleUrl", "people");
		}
		
		public void ClickTapMenu(object sender, EventArgs e)
		{
			ResetOpacity();
			menuimage.Opacity = 1;
			Navigate("NavigationMenuUrl", "menu/");
		}

		/// <summary>
		/// A stored URL beginning with "#!" is appended to the tenant base URL, any other stored
		/// value is loaded as-is, and a missing key loads base + "#!/" + hashBang; with no stored
		/// news URL, for example, that is base + "#!/news/latest". Nothing is loaded while the
		/// current URL is on the sign-in host checked below, so a tap cannot interrupt sign-in.
		/// </summary>
		private void Navigate(string navigationKey, string hashBang)
		{
            var currentUrl = Application.Current.Properties["CurrentURL"]?.ToString() ?? "";
            if (currentUrl.Contains("logon.microsoft.com"))
			{
				return;
			}
			
            if (Application.Current.Properties.ContainsKey(navigationKey))
            {
                var url = Application.Current.Properties[navigationKey]?.ToString() ?? "";

                if (url.StartsWith("#!"))
                {
                    hybridWebView.LoadUrl(TenantUtil.getUrl() + url);
                }
                else hybridWebView.LoadUrl(url);
            }
            else hybridWebView.LoadUrl(TenantUtil.getUrl() + "#!/" + hashBang);
		}
	}
}
