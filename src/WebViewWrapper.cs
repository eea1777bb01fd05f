using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Logger = Platform.Logging.Logger;

// This wrapper class is created to pass in data about the web view.
// Access the web view data to set which URL you want to load, whether or not you want to display the web view loading animation, and post data values that you would like to use.
public class WebViewWrapper
{
	public const string WEB_SCHEME_IAP = "iap"; // The URL scheme used for linking to individual IAP item
	public const string WEB_SCHEME_SHOP = "shop"; // The URL scheme used for linking to the store

	public const string WEB_ARG_SKU = "sku"; // The query string prefix used when passing over a SKU
	// This method will create a new web view.
	public static UniWebView CreateWebView()
	{
		GameObject webViewObject = new GameObject();
		// The static counter gives every created view a distinct object name, for example
		// "WebViewObject_3_".
		webViewObject.name = "WebViewObject_" + (++m_webViewCount) + "_";
		
		UniWebView webView = webViewObject.AddComponent<UniWebView>();
		
		// Cookies are cleared before the view is handed out.
		webView.CleanCookie(null);
		
		return webView;
	}
	
	// This method will trigger the creation of a web view with the passed URL, post data, and determine if you would like to display for the web view to be displayed or not.
	// It takes the WebViewData class to figure out what to display
	public void InitWebView(WebViewData a_webData)
	{
		if (a_webData == null)
		{
			Logger.LogError("WebViewWrapper", "InitWebView called with null WebViewData");

			return;
		}

		// Initialisation happens only once. A second call keeps the first WebViewData.
		if (m_initialized)
		{
			return;
		}
		ViewData = a_webData;

		WebView = CreateWebView();
		WebView.OnLoadBegin += LoadBeginHandler;
		WebView.OnLoadComplete += LoadCompleteHandler;
		WebView.OnWebViewShouldClose += WebViewShouldCloseHandler;
		WebView.OnReceivedMessage += WebViewReceivedMessage;
		
		WebView.insets = ViewData.m_insets;
		
		WebView.SetShowSpinnerWhenLoading(ViewData.m_showSpinnerWhenLoading);

		if (a_webData.URLSchemeList != null)
		{
			for (int scheme = 0; scheme < a_webData.URLSchemeList.Count; ++scheme)
			{
				WebView.AddUrlScheme(a_webData.URLSchemeList[scheme]);
			}
		}

		Logger.LogStatus("WebViewWrapper", "InitWebView - " + this);

		m_initialized = true;
	}
	
	// This method will trigger the load for the web view.
	public bool LoadWebView()
	{
		Logger.LogStatus("WebViewWrapper", "LoadWebView - " + ToString());

		if (!m_initialized)
		{
			Logger.LogError("WebViewWrapper", "LoadInterstitial called before InitWebView()");
			
			return false;
		}
		
		// PostDataList is created only when the first item is added, so without AddPostData or
		// AddDefaultPostData the page loads with no post data.
		for (int i = 0; ViewData.PostDataList != null && i < ViewData.PostDataList.Count; ++i)
		{
			WebViewData.PostData postData = ViewData.PostDataList[i];
			WebView.AddPostData(postData.m_fieldName, postData.m_value);
		}
		
		if (ViewData.m_showViewWhileLoading)
		{
			WebView.Show();
		}
		
		m_loading = true;
		
		WebView.Load(ViewData.m_url);

		// The post data string is read before ClearPostData so the verification request can send
		// the same fields as a query string. Clearing keeps these fields off any later load.
		m_verificationParams = WebView.GetPostDataString();
		WebView.ClearPostData();

		return true;
	}
	
	//This method will tell the webview to display after it has loaded
	public bool DisplayWebView()
	{
		Logger.LogStatus("WebViewWrapper", "DisplayWebView - " + ToString());

		if (!m_loaded || HasError)
		{
			return false;
		}
		
		WebView.Show();
		
		return true;
	}
	
	// This method will hide the web view from displaying
	public bool HideWebView()
	{
		Logger.LogStatus("WebViewWrapper", "HideWebView - " + ToString());

		if (WebView != null)
		{
			WebView.Hide();
		}
		
		return true;
	}
	
	// This method will tell the web view to destroy itself when completed.
	public bool RemoveWebView()
	{
		Logger.LogStatus("WebViewWrapper", "RemoveWebView - " + ToString());

		if (WebView != null)
		{
			WebView.OnLoadBegin -= LoadBeginHandler;
			WebView.OnLoadComplete -= LoadCompleteHandler;
			WebView.OnWebViewShouldClose -= WebViewShouldCloseHandler;
			WebView.OnReceivedMessage -= WebViewReceivedMessage;
			Object.Destroy(WebView.gameObject);
		}
		
		return true;
	}
	
	// This method will be called after the web view starts the loading process.
	private void LoadBeginHandler(UniWebView a_view, string a_url)
	{
		//Don't create another web request if we fail, otherwise we'll end up in an infinite loop
		// And start a new web request
		if (!m_loaded && m_verification == null)
		{
			// The verification request runs only once per wrapper. After LoadComplete, m_loaded is
			// true, so later page loads skip this block.
			string urlForVerification = a_url;
			if (m_verificationParams.Length > 0)
			{
				urlForVerification = a_url + "?" + m_verificationParams;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			// Asking for only the first byte checks that the page can be reached without
			// downloading all of it.
			headers.Add("Range", "bytes=0-0");

			if (WebView.userAgent != null)
			{
				// The check sends the view's own User-Agent so the server treats it like the page
				// request.
				headers.Add("User-Agent", WebView.userAgent);
			}

			m_verification = new WWW(urlForVerification, null, headers);
			// Cleared after first use so the query string is never added a second time.
			m_verificationParams = string.Empty;

			Logger.LogStatus("WebViewWrapper", string.Format("Testing URL: {0}", urlForVerification));
		}

		m_webViewLoaded = false;

		// The coroutine is started on every LoadBegin. The name lets LoadCompleteHandler stop it.
		Runnable.Run(WaitforVerificationCR(), "WebViewWrapperVerification");

		if (OnLoadBegin != null)
		{
			OnLoadBegin(this);
		}
	}
	
	// This method will be called after the web view starts has finished loading.
	private void LoadCompleteHandler(UniWebView a_view, bool a_success, string a_message)
	{
		m_webViewLoaded = true;

		// A failure is reported only once. Stopping the coroutine first keeps it from calling
		// LoadComplete a second time.
		if (!a_success && !HasError)
		{
			Runnable.Stop("WebViewWrapperVerification");

			ErrorString = a_message;

			Logger.LogError("WebViewWrapper", "LoadCompleteHandler - Error - " + a_message);

			LoadComplete();
		}
	}
	
	// This function will wait for any time out or completion of the WebRequest or the WebView completing its load.
	private IEnumerator WaitforVerificationCR()
	{
		float startTime = Time.time;

		// Waits until the web view has loaded and any verification request is done. If there is no
		// request, only the view load is awaited.
		while ((m_verification != null && !m_verification.isDone) || !m_webViewLoaded)
		{
			// A timeout of zero or less waits forever. With a timeout of 5 and a start time of
			// 10.0, this gives up once Time.time passes 15.0.
			if (ViewData.m_timeout > 0 && (Time.time - startTime) > ViewData.m_timeout)
			{
				ErrorString = "Timed out waiting for verification.";

				WebView.Stop();

				break;
			}

			yield return null;
		}

		LoadComplete();
	}

	private void LoadComplete()
	{
		// An earlier error, such as a timeout or a failed page load, takes priority over the
		// verification result. A null or empty error leaves HasError false.
		if (!HasError)
		{
			if (m_verification != null)
			{
				ErrorString = m_verification.error;
			}
		}

		if (HasError)
		{
			Logger.LogError("WebViewWrapper", "LoadComplete - Error - " + ErrorString);
			WebView.Hide();
		}

		m_loading = false;
		m_loaded = true;
		// Clearing the request here, with m_loaded set, keeps later LoadBegin calls from starting
		// a new check.
		m_verification = null;

		Logger.LogStatus("WebViewWrapper", "LoadComplete - " + this);
		
		if (OnLoadComplete != null)
		{
			OnLoadComplete(this);
		}
	}

	// This method will be called after the web view starts trying to close.
	private bool WebViewShouldCloseHandler(UniWebView a_webView)
	{
		Logger.LogStatus("WebViewWrapper", "WebViewClosed - " + a_webView);

		a_webView.Stop();

		if (OnViewClosed != null)
		{
			OnViewClosed(this);
		}

		// Returning true allows the view to close.
		return true;
	}

	private void WebViewReceivedMessage(UniWebView a_webView, UniWebViewMessage a_message)
	{
		Logger.LogStatus("WebViewWrapper", "WebViewReceivedMessage - " + a_webView + " ; WebViewMessage - raw[" + a_message.rawMessage + "]");

		if (OnReceivedMessage != null)
		{
			OnReceivedMessage(this, a_message);
		}
	}

	public override string ToString()
	{
		return string.Format("WebViewWrapper - ViewData[{0}] ; ErrorString[{1}] ; UniWebView[{2}] ; Initialized[{3}] ; Loading[{4}] ; Loaded[{5}]",
		                     ViewData, ErrorString, WebView, m_initialized, m_loading, m_loaded);
	}

	public delegate void WebViewDelegate(WebViewWrapper a_webViewWrapper);

	public delegate void WebViewMessageDelegate(WebViewWrapper a_webViewWrapper, UniWebViewMessage a_webViewMessage);

	public event WebViewDelegate OnLoadBegin;
	public event WebViewDelegate OnLoadComplete;
	public event WebViewDelegate OnViewClosed;
	public event WebViewMessageDelegate OnReceivedMessage;
	
	public class WebViewData
	{
		public string m_url = null;
		public bool m_showViewWhileLoading = false;
		public bool m_showSpinnerWhenLoading = false;
		public UniWebViewEdgeInsets m_insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
		/// <summary>
		/// Timeout in seconds. Zero or less disables the timeout.
		/// </summary>
		public float m_timeout = 5f;

		public List<PostData> PostDataList
		{
			get;
			protected set;
		}

		public List<string> URLSchemeList
		{
			get;
			protected set;
		}
		
		public void AddPostData(PostData a_postData)
		{
			if (PostDataList == null)
			{
				PostDataList = new List<PostData>();
			}
			
			PostDataList.Add(a_postData);
		}

		public void AddCookie(string a_cookieName, string a_cookieValue)
		{
			PostData cookie = new PostData("cookie_" + a_cookieName, a_cookieValue);

			if (PostDataList != null)
			{
				// A cookie replaces any earlier one of the same name. AddCookie("A", "1") stores
				// the field "cookie_A".
				PostDataList.RemoveAll(x => x.m_fieldName == cookie.m_fieldName);
			}

			AddPostData(cookie);
		}

		public void AddDefaultPostData()
		{
			AddPostData(new PostData("mobile", "true"));
			AddPostData(new PostData("gameId", ClientConfig.Instance().Get<string>("AppID")));
			AddPostData(new PostData("gameVersion", ClientConfig.Instance().Get<string>("AppVersion")));
			AddPostData(new PostData("clientOS", OS.GetOperatingSystem()));
			AddPostData(new PostData("clientOSVersion", OS.GetVersion()));
			AddPostData(new PostData("screenHeight", Screen.height.ToString()));
			AddPostData(new PostData("screenWidth", Screen.width.ToString()));
			AddPostData(new PostData("deviceDPI", ((int)Screen.dpi).ToString()));
			
			AddCookie("USER_PREFERRED_LOCALE", Singleton<KILocale>.Instance().IsoCode);
		}

		public void AddURLSchemeData(string a_scheme)
		{
			if (string.IsNullOrEmpty(a_scheme))
			{
				return;
			}

			if (URLSchemeList == null)
			{
				URLSchemeList = new List<string>();
			}

			// Null, empty and duplicate schemes are ignored.
			if (!URLSchemeList.Contains(a_scheme))
			{
				URLSchemeList.Add(a_scheme);
			}
		}
		
		public bool Validate()
		{
			bool valid = true;
			
			// Valid only with a URL and at least one added post data item.
			if (string.IsNullOrEmpty(m_url) || PostDataList == null)
			{
				Logger.LogError("WebViewData", "WebViewData failed to Validate - " + ToString());
				
				valid = false;
			}
			
			return valid;
		}

		public override string ToString()
		{
			return string.Format("WebViewData - URL[{0}] ; ShowWhileLoading[{1}] ; ShowSpinner[{2}] ; PostData[{3}]",
			                     m_url, m_showViewWhileLoading, m_showSpinnerWhenLoading,
			                     PostDataList != null ? PostDataList.Count.ToString() : "<null>");
		}

		public struct PostData
		{
			public string m_fieldName;
			public string m_value;

			public PostData(string a_fieldName, string a_value)
			{
				m_fieldName = a_fieldName;
				m_value = a_value;
			}
		}
	}
	
	public WebViewData ViewData { get; protected set; }
	public UniWebView WebView { get; protected set; }
	/// <summary>
	/// A null or empty ErrorString means no error.
	/// </summary>
	public bool HasError { get { return !string.IsNullOrEmpty(ErrorString); } }
	public string ErrorString {	get; protected set; }
	
	private WWW m_verification = null;

	private string m_verificationParams = string.Empty; //The parameters sent to webview during the LoadBegin callback

	private bool m_initialized = false;
	private bool m_loading = false;
	private bool m_loaded = false;
	private bool m_webViewLoaded = false;

	private static int m_webViewCount = 0;
}
