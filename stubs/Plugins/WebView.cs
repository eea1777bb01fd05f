// Stand-in for the UniWebView plug-in (a native web view shown over the game): UniWebView,
// UniWebViewMessage, UniWebViewEdgeInsets. Nothing is drawn: the view keeps the URL, the form fields
// and the URL schemes it is given, and raises the load events as a native view would, one frame after
// Load (OnLoadBegin) and one frame later (OnLoadComplete, success). ReceiveMessage and RequestClose stand
// for the page following a link with a registered scheme and the user closing the view.
using System;
using System.Collections.Generic;
using System.Text;
using StandIns;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void LoadBeginDelegate(UniWebView a_webView, string a_url);
	public delegate void LoadCompleteDelegate(UniWebView a_webView, bool a_success, string a_errorMessage);
	public delegate bool WebViewShouldCloseDelegate(UniWebView a_webView);
	public delegate void ReceivedMessageDelegate(UniWebView a_webView, UniWebViewMessage a_message);

	public event LoadBeginDelegate OnLoadBegin;
	public event LoadCompleteDelegate OnLoadComplete;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;
	public event ReceivedMessageDelegate OnReceivedMessage;

	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);

	private enum LoadState { Idle, Requested, Begun }

	private readonly List<KeyValuePair<string, string>> m_postData = new List<KeyValuePair<string, string>>();
	private readonly List<string> m_urlSchemes = new List<string>();
	private LoadState m_loadState = LoadState.Idle;

	public string url { get; private set; }
	/// <summary>The form fields sent with the last Load, url-encoded.</summary>
	public string loadedPostData { get; private set; }
	public bool isShowing { get; private set; }
	public bool showSpinnerWhenLoading { get; private set; }
	public bool isLoading { get { return m_loadState != LoadState.Idle; } }

	public string userAgent
	{
		get { return StandInSettings.Get(StandInSettings.WEBVIEW_USER_AGENT); }
	}

	public IList<string> urlSchemes
	{
		get { return m_urlSchemes.AsReadOnly(); }
	}

	public void CleanCookie(string a_key)
	{
		// The stand-in keeps no cookies, so there is nothing to clear.
	}

	public void SetShowSpinnerWhenLoading(bool a_show)
	{
		showSpinnerWhenLoading = a_show;
	}

	public void AddUrlScheme(string a_scheme)
	{
		if (!string.IsNullOrEmpty(a_scheme) && !m_urlSchemes.Contains(a_scheme))
		{
			m_urlSchemes.Add(a_scheme);
		}
	}

	public void AddPostData(string a_key, string a_value)
	{
		m_postData.Add(new KeyValuePair<string, string>(a_key, a_value));
	}

	public string GetPostDataString()
	{
		StringBuilder builder = new StringBuilder();
		foreach (KeyValuePair<string, string> field in m_postData)
		{
			if (builder.Length > 0)
			{
				builder.Append('&');
			}
			builder.Append(Uri.EscapeDataString(field.Key ?? string.Empty));
			builder.Append('=');
			builder.Append(Uri.EscapeDataString(field.Value ?? string.Empty));
		}
		return builder.ToString();
	}

	public void ClearPostData()
	{
		m_postData.Clear();
	}

	public void Load(string a_url)
	{
		url = a_url;
		loadedPostData = GetPostDataString();
		m_loadState = LoadState.Requested;
	}

	public void Stop()
	{
		m_loadState = LoadState.Idle;
	}

	public void Show()
	{
		isShowing = true;
	}

	public void Hide()
	{
		isShowing = false;
	}

	/// <summary>
	/// The page follows a link: when its scheme was added with AddUrlScheme, OnReceivedMessage is raised
	/// and true returned.
	/// </summary>
	public bool ReceiveMessage(string a_rawMessage)
	{
		UniWebViewMessage message = new UniWebViewMessage(a_rawMessage);
		if (!m_urlSchemes.Contains(message.scheme))
		{
			return false;
		}
		if (OnReceivedMessage != null)
		{
			OnReceivedMessage(this, message);
		}
		return true;
	}

	/// <summary>
	/// The user closes the view: it hides unless an OnWebViewShouldClose handler answers false.
	/// </summary>
	public bool RequestClose()
	{
		bool close = true;
		if (OnWebViewShouldClose != null)
		{
			foreach (WebViewShouldCloseDelegate handler in OnWebViewShouldClose.GetInvocationList())
			{
				close &= handler(this);
			}
		}
		if (close)
		{
			Hide();
		}
		return close;
	}

	private void Update()
	{
		switch (m_loadState)
		{
			case LoadState.Requested:
				m_loadState = LoadState.Begun;
				if (OnLoadBegin != null)
				{
					OnLoadBegin(this, url);
				}
				break;
			case LoadState.Begun:
				m_loadState = LoadState.Idle;
				if (OnLoadComplete != null)
				{
					OnLoadComplete(this, true, null);
				}
				break;
		}
	}
}

public class UniWebViewMessage
{
	public UniWebViewMessage(string a_rawMessage)
	{
		rawMessage = a_rawMessage ?? string.Empty;
		int split = rawMessage.IndexOf("://", StringComparison.Ordinal);
		scheme = split > 0 ? rawMessage.Substring(0, split) : string.Empty;
	}

	public string rawMessage { get; private set; }
	public string scheme { get; private set; }
}

public class UniWebViewEdgeInsets
{
	public int top;
	public int left;
	public int bottom;
	public int right;

	public UniWebViewEdgeInsets(int a_top, int a_left, int a_bottom, int a_right)
	{
		top = a_top;
		left = a_left;
		bottom = a_bottom;
		right = a_right;
	}
}
