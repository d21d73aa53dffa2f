/*
 * Attaches to a WebView and sends any navigation whose URL starts with "http" to the system
 * browser through Xamarin.Essentials, with the configured LaunchMode and TitleMode. The check
 * ignores case, so https links are caught too. Other schemes load inside the WebView as usual.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Behaviors
{
    public class WebViewBrowserLinkBehavior : Behavior<WebView>
    {
        public static readonly BindableProperty ToolbarBackgroundColorProperty = BindableProperty.Create(nameof(ToolbarBackgroundColor), typeof(Color), typeof(WebViewBrowserLinkBehavior), Color.Default);
        public static readonly BindableProperty ToolbarForegroundColorProperty = BindableProperty.Create(nameof(ToolbarForegroundColor), typeof(Color), typeof(WebViewBrowserLinkBehavior), Color.Default);

        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }

        public Color ToolbarBackgroundColor
        {
            get => (Color)GetValue(ToolbarBackgroundColorProperty);
            set => SetValue(ToolbarBackgroundColorProperty, value);
        }

        public Color ToolbarForegroundColor
        {
            get => (Color)GetValue(ToolbarForegroundColorProperty);
            set => SetValue(ToolbarForegroundColorProperty, value);
        }

        protected override void OnAttachedTo(WebView webView)
        {
            base.OnAttachedTo(webView);
            webView.Navigating += AbrirNoNavegador;
        }

        protected override void OnDetachingFrom(WebView webView)
        {
            // Unsubscribes on detach, so a WebView that outlives the behavior stops routing links
            // through it.
            webView.Navigating -= AbrirNoNavegador;
            base.OnDetachingFrom(webView);
        }

        // Um link tocado no conteúdo abre no navegador, não dentro do WebView.
        private async void AbrirNoNavegador(object sender, WebNavigatingEventArgs e)
        {
            if (!e.Url.StartsWith("http", System.StringComparison.OrdinalIgnoreCase))
                return;
            // Cancel must be set before the await: the WebView reads the event args when the async
            // handler first yields, and a later change would come too late.
            e.Cancel = true;
            await Browser.OpenAsync(e.Url, new BrowserLaunchOptions { LaunchMode = LaunchMode, TitleMode = TitleMode });
        }
    }
}
