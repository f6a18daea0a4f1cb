// Stand-in for the phone itself: it starts the app on the main thread, lays out the shown page at
// phone size, loads the images a renderer would load, and shows the screen as text. Its input is
// typed lines: tap X, type TEXT, back, scan TEXT, quit. Tests make the same calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public class PhoneDevice
    {
        /// <summary>
        /// Every page and modal page is laid out at this one 360 by 640 size, while a real phone
        /// lays pages out at the size of its own display.
        /// </summary>
        public static readonly Rectangle ScreenSize = new Rectangle(0, 0, 360, 640);

        static readonly HttpClient http = new HttpClient();

        readonly TextWriter output;
        readonly ConditionalWeakTable<Image, ImageSource> loadedImages = new ConditionalWeakTable<Image, ImageSource>();
        readonly List<(string Text, Action Tap)> targets = new List<(string, Action)>();
        Application app;
        Page shownPage;
        string lastScreen;

        /// <summary>
        /// Makes the calling thread the phone's main thread; the app's Properties are kept in the
        /// data folder. With an output the screen is printed whenever it changes.
        /// </summary>
        public PhoneDevice(string dataFolder, TextWriter output = null)
        {
            this.output = output;
            Current = this;
            Directory.CreateDirectory(dataFolder);
            MainThread = new MainThread();
            MainThread.Crashed += e =>
            {
                Crashes.Add(e);
                output?.WriteLine("crash: " + e);
            };
            SynchronizationContext.SetSynchronizationContext(MainThread);

            PhoneProperties.File = Path.Combine(dataFolder, "Properties.xml");
            Device.PlatformServices = new PhonePlatformServices(MainThread, uri =>
            {
                OpenedUris.Add(uri);
                output?.WriteLine("open: " + uri);
            }, () => Ended = true);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
            DependencyService.Register<IDeserializer, PhoneProperties>();
        }

        /// <summary>The phone made last.</summary>
        public static PhoneDevice Current { get; private set; }

        public MainThread MainThread { get; }
        /// <summary>False in airplane mode.</summary>
        public bool Online { get; set; } = true;
        public List<Uri> OpenedUris { get; } = new List<Uri>();
        public List<Exception> Crashes { get; } = new List<Exception>();
        /// <summary>True once the app was left (back on the first view, or quit).</summary>
        public bool Ended { get; private set; }

        public void Start(Func<Application> createApp)
        {
            app = createApp();
            Application.Current = app;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowMainPage();
            };
            app.ModalPushed += (s, e) => e.Modal.Layout(ScreenSize);
            ShowMainPage();
            RunUntilIdle();
        }

        void ShowMainPage()
        {
            shownPage?.SendDisappearing();
            shownPage = app.MainPage;
            if (shownPage == null)
                return;
            shownPage.Layout(ScreenSize);
            shownPage.SendAppearing();
        }

        /// <summary>The top modal page when one is open, else the main page.</summary>
        public Page ShownPage => app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;

        /// <summary>Runs the main thread until the condition holds; false when the time ran out.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                MainThread.RunPending();
                Frame();
                if (condition())
                    return true;
                if (Ended || DateTime.UtcNow > end)
                    return false;
                MainThread.Wait(TimeSpan.FromMilliseconds(20));
            }
        }

        /// <summary>Runs the main thread until nothing has been queued for a short while.</summary>
        public void RunUntilIdle(int quietMilliseconds = 300)
        {
            var quietSince = DateTime.UtcNow;
            RunUntil(() =>
            {
                if (MainThread.RunPending())
                    quietSince = DateTime.UtcNow;
                return (DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMilliseconds;
            }, TimeSpan.FromSeconds(30));
        }

        /// <summary>Waits until the screen shows the text; false when it did not within the time.</summary>
        public bool WaitFor(string text, int seconds = 10) =>
            RunUntil(() => Screen.Contains(text), TimeSpan.FromSeconds(seconds));

        /// <summary>Runs one typed line; false for "quit" and once the app has ended.</summary>
        public bool Command(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1);
            switch (verb)
            {
                case "tap": Tap(rest); break;
                case "type": Type(rest); break;
                case "back": Back(); break;
                case "scan": Scan(rest); break;
                case "quit": Ended = true; break;
                case "": break;
                default: output?.WriteLine("? tap X | type TEXT | back | scan TEXT | quit"); break;
            }
            RunUntilIdle();
            return !Ended;
        }

        /// <summary>
        /// Taps by number, by the whole text of a tappable thing, by a part of it, or by all of the
        /// words given.
        /// </summary>
        public void Tap(string what)
        {
            Render();
            // A target is picked by its rendered text, not by a screen position as a real touch
            // is. The steps are tried in turn: the number, the exact text, a part of the text,
            // then all of the words. When several targets match, the first one in render order
            // wins.
            var found = int.TryParse(what, out var n) && n >= 1 && n <= targets.Count ? targets[n - 1].Tap : null;
            var words = what.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            found = found
                ?? targets.FirstOrDefault(t => t.Text == what).Tap
                ?? targets.FirstOrDefault(t => t.Text.Contains(what)).Tap
                ?? targets.FirstOrDefault(t => words.All(w => t.Text.Contains(w))).Tap;
            if (found == null)
                throw new InvalidOperationException($"nothing to tap for \"{what}\" on:\n{Screen}");
            found();
        }

        /// <summary>Types into the entry shown last (the one on top), then completes it.</summary>
        public void Type(string text)
        {
            var entry = Visible(ShownPage).OfType<Entry>().LastOrDefault()
                ?? throw new InvalidOperationException("no entry on:\n" + Screen);
            // The whole text is set in one step and Completed is raised at once, whereas a real
            // keyboard changes Text key by key and raises Completed only on the return key.
            entry.Text = text;
            entry.SendCompleted();
        }

        /// <summary>The back key: the top modal page first; unhandled, the app is left.</summary>
        public void Back()
        {
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (!app.MainPage.SendBackButtonPressed())
                Ended = true;
        }

        /// <summary>The camera reads the text: it goes to the shown scanner view.</summary>
        public void Scan(string text)
        {
            var scanner = Visible(ShownPage).OfType<ZXingScannerView>().FirstOrDefault()
                ?? throw new InvalidOperationException("no camera on:\n" + Screen);
            // The result is raised even while the view is not scanning or analyzing, whereas a
            // real camera passes on results only while analysis runs.
            scanner.RaiseScanResult(text);
        }

        public string Screen => Render();

        void Frame()
        {
            var page = ShownPage;
            if (page == null)
                return;
            // What renderers do for each new element: it is on the platform now and gets laid out.
            if (EnablePlatform(page) || page.Bounds.Width <= 0)
            {
                page.Layout(ScreenSize);
                page.ForceLayout();
            }
            foreach (var image in Visible(page).OfType<Image>())
                LoadImage(image);
            if (output != null)
            {
                var screen = Render();
                if (screen != lastScreen)
                {
                    lastScreen = screen;
                    output.WriteLine("------------------------------------------------------------");
                    output.Write(screen);
                }
            }
        }

        /// <summary>What a renderer does: the image loads, and IsLoading says so meanwhile.</summary>
        void LoadImage(Image image)
        {
            var source = image.Source;
            if (source == null || (loadedImages.TryGetValue(image, out var loaded) && loaded == source))
                return;
            loadedImages.AddOrUpdate(image, source);
            var controller = (IImageController)image;
            controller.SetIsLoading(true);
            // A web image's bytes are fetched and then dropped, and a failed fetch still ends
            // loading normally, whereas a real renderer decodes and draws the image. Other kinds
            // of source finish loading on the next queue run without being read.
            MainThread.Enqueue(async () =>
            {
                try
                {
                    if (source is UriImageSource uri && uri.Uri != null)
                        await http.GetByteArrayAsync(uri.Uri);
                }
                catch (Exception)
                {
                }
                controller.SetIsLoading(false);
            });
        }

        static bool EnablePlatform(Element element)
        {
            var changed = false;
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                changed = true;
            }
            foreach (var child in Children(element))
                changed |= EnablePlatform(child);
            return changed;
        }

        IEnumerable<Element> Visible(Element element)
        {
            if (element == null || (element is VisualElement v && (!v.IsVisible || v.Opacity <= 0)))
                yield break;
            yield return element;
            foreach (var child in Children(element))
                foreach (var e in Visible(child))
                    yield return e;
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView list)
            {
                if (list.HeaderElement != null)
                    yield return list.HeaderElement;
                for (var i = 0; i < list.TemplatedItems.Count; i++)
                    if (list.TemplatedItems[i] is ViewCell cell && cell.View != null)
                        yield return cell.View;
                if (list.FooterElement != null)
                    yield return list.FooterElement;
                yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                yield return child;
        }

        string Render()
        {
            targets.Clear();
            var lines = new List<string>();
            var page = ShownPage;
            if (page != null)
                RenderElement(page, lines, 0);
            return string.Join("", lines.Select(l => l + "\n"));
        }

        /// <summary>An icon without text of its own is named with the row it stands in.</summary>
        void RenderElement(Element element, List<string> lines, int depth, string row = null)
        {
            if (element is VisualElement v && (!v.IsVisible || v.Opacity <= 0))
                return;
            var indent = new string(' ', depth * 2);
            var dim = element is VisualElement ve && ve.Opacity < 1 ? " (dim)" : "";

            var tap = TapOf(element);
            if (tap != null)
            {
                var text = TextOf(element);
                if (row != null && text.StartsWith("("))
                    text += " " + row;
                targets.Add((text, tap));
                lines.Add($"{indent}[{targets.Count}] {text}{dim}");
                foreach (var child in Children(element))
                    RenderInner(child, lines, depth + 1);
                return;
            }

            if (element is ListView list)
            {
                if (list.HeaderElement != null)
                    RenderElement(list.HeaderElement, lines, depth);
                // Rows are tappable here only when something other than the list itself handles
                // ItemTapped or ItemSelected, whereas a real list lets any row take a tap and be
                // selected.
                var rowTaps = Subscribers(typeof(ListView), list, "ItemTapped") + Subscribers(typeof(ListView), list, "ItemSelected") > 0;
                for (var i = 0; i < list.TemplatedItems.Count; i++)
                {
                    // Only ViewCell rows are listed. TextCell, ImageCell and other cells, which a
                    // real list draws, are left out here.
                    if (!(list.TemplatedItems[i] is ViewCell cell) || cell.View == null)
                        continue;
                    if (rowTaps)
                    {
                        var index = i;
                        var text = TextOf(cell.View);
                        targets.Add((text, () => list.NotifyRowTapped(index, cell)));
                        lines.Add($"{indent}[{targets.Count}] {text}");
                        foreach (var child in Children(cell.View))
                            RenderInner(child, lines, depth + 1);
                    }
                    else
                    {
                        lines.Add($"{indent}- row");
                        RenderElement(cell.View, lines, depth + 1, TextOf(cell.View));
                    }
                }
                if (list.FooterElement != null)
                    RenderElement(list.FooterElement, lines, depth);
                return;
            }

            var own = OwnText(element);
            if (own != null)
                lines.Add($"{indent}{own}{dim}");
            foreach (var child in Children(element))
                RenderElement(child, lines, depth, row);
        }

        /// <summary>Inside a tappable thing only the tappable things within get lines of their own.</summary>
        void RenderInner(Element element, List<string> lines, int depth)
        {
            if (element is VisualElement v && (!v.IsVisible || v.Opacity <= 0))
                return;
            if (TapOf(element) != null || element is ListView)
            {
                RenderElement(element, lines, depth);
                return;
            }
            foreach (var child in Children(element))
                RenderInner(child, lines, depth);
        }

        string TextOf(Element element)
        {
            var texts = Visible(element).Select(OwnText).Where(t => !string.IsNullOrEmpty(t)).ToList();
            var words = texts.Where(t => !t.StartsWith("(")).ToList();
            return string.Join(" | ", words.Count > 0 ? words : texts);
        }

        static string OwnText(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = label.Text ?? label.FormattedText?.ToString();
                    return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
                case Entry entry:
                    return $"[entry: {entry.Text}] ({entry.Placeholder})";
                case Image image:
                    return image.Source == null ? null : $"({ImageName(image.Source)})";
                case ZXingScannerView scanner:
                    return scanner.IsScanning && scanner.IsAnalyzing ? "(camera)" : "(camera waits)";
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case Slider slider:
                    return $"(seek {slider.Value:0}/{slider.Maximum:0})";
                case ProgressBar progress:
                    return progress.Progress > 0 ? $"(progress {progress.Progress:P0})" : null;
                default:
                    return null;
            }
        }

        /// <summary>A resource image is named by its file name, an image from the web by "image".</summary>
        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return Path.GetFileNameWithoutExtension(file.File);
                case StreamImageSource stream:
                    var name = NameIn(stream.Stream?.Target, 3);
                    if (name == null)
                        return "picture";
                    var parts = name.Split('.');
                    return parts.Length >= 2 ? parts[parts.Length - 2] : name;
                default:
                    return "image";
            }
        }

        /// <summary>The resource name that the stream's closure holds, or a closure it holds.</summary>
        static string NameIn(object closure, int depth)
        {
            if (closure == null || depth == 0)
                return null;
            var values = closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => f.GetValue(closure)).ToList();
            return values.OfType<string>().FirstOrDefault() ?? values.OfType<Delegate>().Select(d => NameIn(d.Target, depth - 1)).FirstOrDefault(n => n != null);
        }

        static Action TapOf(Element element)
        {
            if (!(element is View view) || !view.IsEnabled)
                return null;
            // Only the first tap recognizer fires, whatever its NumberOfTapsRequired, whereas a
            // real tap reaches each recognizer whose required count is met.
            var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (gesture == null)
                return null;
            return () => gesture.SendTapped(view);
        }

        static int Subscribers(Type type, object target, string eventName)
        {
            var field = type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic);
            var handler = field?.GetValue(target) as Delegate;
            return handler?.GetInvocationList().Count(d => d.Target != target) ?? 0;
        }
    }
}
