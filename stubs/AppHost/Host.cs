// Stand-in for the phone platform that hosts the app, which can't be built here. It creates the
// real App, shows the page on top as text (title, labels, entries, buttons, switches, list rows, in
// page order, hidden ones left out), shows alerts as they come, and carries out a user's commands
// through the pages' own controls. After each command it lets the app's handlers come to rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using AccessControl;
using AccessControl.Helpers;
using AccessControl.SQL;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace AppHost
{
    public class Host : IDisposable
    {
        public const string Commands = "tap TARGET | doubletap | type TARGET=TEXT | toggle TARGET | pick ROW | scan TEXT | zebra TEXT | back | yes | no | quit";

        readonly HostContext context = new HostContext();
        readonly TextWriter output;
        readonly List<AlertArguments> questions = new List<AlertArguments>();
        readonly StringBuilder printed = new StringBuilder();
        Application app;
        Page shown;

        public Host(string dataFolder, TextWriter output)
        {
            this.output = output;
            PlatformStandIn platform = new PlatformStandIn(context);
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<IDBInterface>(new SqliteDatabase(dataFolder));
            SessionHelper.SCAN_DATA = null;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alert(alert));
            Execute(() => app = new App());
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<string, string>("zebra", "barcode");
        }

        // Carries out one command (none: only prints) and prints the screen; returns all that it printed.
        public string Run(string command)
        {
            printed.Clear();
            string verb = command.Trim().Split(' ')[0], rest = command.Trim().Substring(verb.Length).Trim();
            switch (verb)
            {
                case "tap": Execute(() => Tap(rest)); break;
                case "doubletap": Execute(() => Tapper(g => g.NumberOfTapsRequired == 2, null)()); break;
                case "type": Execute(() => Entry(rest.Split('=')[0].Trim()).Text = rest.Substring(rest.IndexOf('=') + 1)); break;
                case "toggle": Execute(() => { Switch s = (Switch)Named(rest); s.IsToggled = !s.IsToggled; }); break;
                case "pick": Execute(() => Pick(rest)); break;
                case "scan": Execute(() => Visible(TopPage()).OfType<ZXingScannerView>().First().Scan(rest)); break;
                case "zebra": Execute(() => MessagingCenter.Send<string, string>("zebra", "barcode", rest)); break;
                case "back": Execute(Back); break;
                case "yes":
                case "no": Execute(() => Answer(verb == "yes")); break;
                case "": break;
                default: Print("? " + Commands); break;
            }
            PrintScreen();
            return printed.ToString();
        }

        public void PrintScreen()
        {
            Page page = TopPage();
            Dictionary<object, string> names = Names(page);
            Print("=== " + page.Title + " ===");
            foreach (ToolbarItem item in page.ToolbarItems.Where(i => i.IconImageSource != null || !string.IsNullOrEmpty(i.Text)))
                Print("[" + (item.Text ?? File(item.IconImageSource)) + "]");
            foreach (Element element in Visible(page))
            {
                string name = names.TryGetValue(element, out string n) ? n : null;
                switch (element)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text): Print(label.Text); break;
                    case Entry entry: Print((name ?? "") + ": «" + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "»"); break;
                    case Button button: Print("[" + button.Text + "]" + (button.IsEnabled ? "" : " (desactivado)")); break;
                    case Switch toggle: Print(name + ": " + (toggle.IsToggled ? "[x]" : "[ ]")); break;
                    case Image image when name != null && image.Source != null: Print("(" + name + ": " + File(image.Source) + ")"); break;
                    case ListView list:
                        ITemplatedItemsList<Cell> rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        for (int i = 0; i < rows.Count; i++)
                            Print("  " + (i + 1) + ". " + string.Join(" ", Visible(((ViewCell)rows[i]).View).Select(Row).Where(t => t != null)));
                        break;
                }
            }
        }

        void Print(string line)
        {
            output.WriteLine(line);
            printed.AppendLine(line);
        }

        static string Row(Element element) => element is Label label ? label.Text : element is Image image && image.Source != null ? "(" + File(image.Source) + ")" : null;

        static string File(ImageSource source) => (source as FileImageSource)?.File;

        void Alert(AlertArguments alert)
        {
            if (alert.Accept == null)
            {
                // A one-button alert: the user reads it and taps its button.
                Print("! " + alert.Title + " " + alert.Message + " [" + alert.Cancel + "]");
                // Here a one-button alert is settled with false as soon as it is printed; on the
                // platform, DisplayAlert's task completes only when the user taps the button.
                alert.SetResult(false);
            }
            else
            {
                Print("! " + alert.Title + " " + alert.Message + " [" + alert.Accept + "/" + alert.Cancel + "] (yes/no)");
                questions.Add(alert);
            }
        }

        void Answer(bool accept)
        {
            if (questions.Count == 0) throw new InvalidOperationException("No hay ninguna pregunta abierta");
            AlertArguments question = questions[0];
            questions.RemoveAt(0);
            question.SetResult(accept);
        }

        // Runs the action on the main thread's queue, then everything that it set going, until every
        // handler has finished or waits for an answer; then tells the pages on top that they appear.
        void Execute(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                context.Post(_ => action(), null);
                RunToRest();
                // Appearing and Disappearing are raised only here, after a command settles, and at
                // most ten page changes are followed per command. On the platform, the renderer
                // raises them as each page is shown or hidden.
                for (int i = 0; i < 10 && TopPage() != shown; i++)
                {
                    Page hidden = shown, top = shown = TopPage();
                    context.Post(_ => { hidden?.SendDisappearing(); top.SendAppearing(); }, null);
                    RunToRest();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        void RunToRest()
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                if (context.TryTake(TimeSpan.Zero, out Action work)) { RunWork(work); continue; }
                EnablePages();
                if (context.TryTake(TimeSpan.Zero, out work)) { RunWork(work); continue; }
                if (context.Operations <= questions.Count) return;
                // After 30 seconds the host stops waiting and prints a busy notice while the work
                // stays queued; the platform's main loop has no such limit.
                if (DateTime.UtcNow > limit) { Print("! (la aplicación sigue ocupada)"); return; }
                if (context.TryTake(TimeSpan.FromMilliseconds(50), out work)) RunWork(work);
            }
        }

        void RunWork(Action work)
        {
            try { work(); }
            catch (Exception ex) { Print("! Error: " + ex.Message); }
        }

        IEnumerable<Page> Pages()
        {
            foreach (Page page in new[] { app.MainPage }.Concat(app.MainPage.Navigation.ModalStack))
            {
                yield return page;
                if (page is NavigationPage navigation)
                    foreach (Page inner in navigation.Navigation.NavigationStack) yield return inner;
            }
        }

        // A page shows its alerts only once the platform has taken it up.
        void EnablePages()
        {
            foreach (Page page in Pages().ToList()) page.IsPlatformEnabled = true;
        }

        Page TopPage()
        {
            Page top = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            return top is NavigationPage navigation ? navigation.CurrentPage : top;
        }

        void Back()
        {
            Page top = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            // Back pops directly and never calls SendBackButtonPressed, so a page's
            // OnBackButtonPressed cannot cancel it, as it can with the platform's back button. A
            // pushed page is popped before a modal one.
            if (top.Navigation.NavigationStack.Count > 1) top.Navigation.PopAsync();
            else if (top != app.MainPage) app.MainPage.Navigation.PopModalAsync();
        }

        static IEnumerable<Element> Visible(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            IEnumerable<Element> children = element is ContentPage page ? new[] { page.Content }
                : element is ScrollView scroll ? new[] { scroll.Content }
                : element is ContentView content ? new[] { content.Content }
                : element is Layout<Xamarin.Forms.View> layout ? layout.Children
                : Enumerable.Empty<Element>();
            foreach (Element child in children)
                foreach (Element inner in Visible(child)) yield return inner;
        }

        // The page's x:Name fields, by the element they hold.
        static Dictionary<object, string> Names(Page page)
        {
            Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (field.GetValue(page) is Element element) names.TryAdd(element, field.Name);
            return names;
        }

        Element Named(string name)
        {
            Page page = TopPage();
            return Names(page).Where(n => n.Value == name).Select(n => n.Key).OfType<Element>().FirstOrDefault(e => e is ToolbarItem || Visible(page).Contains(e))
                ?? throw new ArgumentException("No hay nada llamado " + name);
        }

        // An entry by its x:Name, or by the label just before it.
        Entry Entry(string target)
        {
            Element before = null;
            foreach (Element element in Visible(TopPage()))
            {
                if (element is Entry entry && before is Label label && label.Text == target) return entry;
                if (element is Label || element is Entry) before = element;
            }
            return (Entry)Named(target);
        }

        void Tap(string target)
        {
            Page page = TopPage();
            Dictionary<object, string> names = Names(page);
            foreach (Element element in Visible(page))
                if (element is Button button && (button.Text == target || names.GetValueOrDefault(button) == target))
                {
                    if (!button.IsEnabled) throw new InvalidOperationException("[" + button.Text + "] está desactivado");
                    ((IButtonController)button).SendClicked();
                    return;
                }
            ToolbarItem item = page.ToolbarItems.FirstOrDefault(i => names.GetValueOrDefault(i) == target || i.Text == target || File(i.IconImageSource) == target);
            if (item != null) { ((IMenuItemController)item).Activate(); return; }
            Tapper(g => g.NumberOfTapsRequired == 1, target)();
        }

        // A tappable layout that shows the target text, or any one when target is null.
        Action Tapper(Func<TapGestureRecognizer, bool> taps, string target)
        {
            foreach (Xamarin.Forms.View view in Visible(TopPage()).OfType<Xamarin.Forms.View>())
                foreach (TapGestureRecognizer gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(taps))
                    if (target == null || Visible(view).OfType<Label>().Any(l => l.Text == target))
                        return () => gesture.SendTapped(view);
            throw new ArgumentException("No hay nada que tocar: " + target);
        }

        // A list row by its number or by a text it shows.
        void Pick(string target)
        {
            ListView list = Visible(TopPage()).OfType<ListView>().First();
            ITemplatedItemsList<Cell> rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < rows.Count; i++)
                if (target == (i + 1).ToString() || Visible(((ViewCell)rows[i]).View).OfType<Label>().Any(l => l.Text == target))
                {
                    list.NotifyRowTapped(i, rows[i]);
                    return;
                }
            throw new ArgumentException("No hay ninguna fila " + target);
        }
    }
}
