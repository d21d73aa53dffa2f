// Stand-in for Xamarin.Forms' Android platform (not served here, no Android): Forms.Init, FormsAppCompatActivity with
// LoadApplication and the activity lifecycle the app sees (start, sleep, resume, back button), and the few Android
// types a MainActivity touches (Activity, Bundle, Permission). The page itself is shown by the console screen.
using System;
using Xamarin.Forms.Platform.ConsoleScreen;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.App
{
    using Android.OS;

    public class Activity
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

        // What Android does to the activity; the head's Main and the tests call these. The app's threads run in the
        // phone's language and region, as Xamarin.Android sets them: a Brazilian phone (pt-BR).
        public void Launch(Bundle savedInstanceState = null)
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            OnCreate(savedInstanceState); OnStart(); OnResume();
        }
        public void Leave() { OnPause(); OnStop(); }
        public void Return() { OnRestart(); OnStart(); OnResume(); }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Leave();
            OnDestroy();
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        // The calling thread becomes the app's main (UI) thread, as the Android main looper is.
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            MainLoop.Install();
            Screen.Clear();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.OS;

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        bool _started;
        Application _app;

        // The activity whose application the screen shows (the last one that loaded an application).
        internal static FormsAppCompatActivity Current { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            _app = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            Current = this;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_app == null) return;
            if (_started) _app.SendResume(); else _app.SendStart();
            _started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_started) _app?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (!SendBack(_app)) base.OnBackPressed();
        }

        // The top modal page (popped unless it handles the press), else the main page (NavigationPage pops,
        // MasterDetailPage closes its menu); false when nothing handled it (Android then finishes the activity).
        internal static bool SendBack(Application app)
        {
            if (app == null) return false;
            if (app.Modals.Count > 0)
            {
                if (!app.Modals[app.Modals.Count - 1].SendBackButtonPressed()) app.PopModal();
                return true;
            }
            return app.MainPage != null && app.MainPage.SendBackButtonPressed();
        }
    }
}

namespace Xamarin.Forms
{
    // [assembly: ExportRenderer(typeof(View), typeof(Renderer))]: the platform renderer a head gives one of the app's views.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
        public Type HandlerType { get; }
        public Type TargetType { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer { void SetElement(VisualElement element); }

    public class VisualElementRenderer<TElement> : IVisualElementRenderer where TElement : VisualElement
    {
        public TElement Element { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }
    }

    // The renderers exported by the head and the app: the screen makes one for an element of such a type when it first shows it.
    static class Renderers
    {
        static readonly ConditionalWeakTable<Element, IVisualElementRenderer> Feitos = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        static ExportRendererAttribute[] _exportados;

        internal static void Attach(Element e)
        {
            _exportados ??= AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()).ToArray();
            var exportado = _exportados.FirstOrDefault(x => x.HandlerType.IsInstanceOfType(e));
            if (exportado == null || Feitos.TryGetValue(e, out _)) return;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(exportado.TargetType);
            Feitos.Add(e, renderer);
            renderer.SetElement((VisualElement)e);
        }
    }
}
