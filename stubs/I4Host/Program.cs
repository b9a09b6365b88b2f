// Stand-in for the framework's host program, which starts every hosted part:
//   I4Host <assembly>... [--page <type>] [argument...]
// It loads the part assemblies, creates the main window (Prop.MainWindow) and the page (Prop.MainPage,
// a type of the loaded assemblies), raises the start-up statuses on every static
// I4EventInitialize(I4EventArgs) of the loaded assemblies, and runs. The other arguments become
// Prop.CommandLineArguments; `run <appId>[,<appId>...]` among them is handed to the page as one message
// I4_APP_RUN per app once MainWindowReady has run. A later start of the same page in the same session hands
// its arguments to the running one over a named pipe and exits, when that page takes I4_APP_RUN.
// AppID, ServiceKey, AppManager and AppBinaryEncoding (default utf-8) are read
// from the settings of the program's .config, where the app manager writes them for the apps it installs;
// a copy of the host with another name may also give its Parts and Page there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using I4Framework;
using I4Framework.Define;

namespace I4Host
{
    public static class Program
    {
        private static readonly List<Type> types = new List<Type>();

        private static string page;

        /// <summary>Held by the start of the program that takes the later starts' arguments.</summary>
        private static Mutex instance;

        private static readonly ManualResetEvent ready = new ManualResetEvent(false);

        [STAThread]
        public static void Main(string[] args)
        {
            List<string> arguments = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--page" && i + 1 < args.Length)
                {
                    page = args[++i];
                }
                else if ((args[i].EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || args[i].EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) && File.Exists(args[i]))
                {
                    Load(args[i]);
                }
                else
                {
                    arguments.Add(args[i]);
                }
            }
            Prop.CommandLineArguments = arguments.ToArray();
            Func.SetAppProperty("AppBinaryEncoding", "utf-8");
            ReadSettings();
            string name = "I4Host." + page + "." + Process.GetCurrentProcess().SessionId;
            instance = new Mutex(false, @"Local\" + name);
            bool first = Own();
            if (!first && HandOver(name, Prop.CommandLineArguments))
            {
                return;
            }
            if (first || Own())
            {
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                new Thread(() => Listen(name, dispatcher)) { IsBackground = true }.Start();
            }
            Prop.AppCulture = Func.GetAppGlobalPermanentData("AppCulture", Prop.AppCulture);

            Application app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            Window splash = new Window { WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen, ShowInTaskbar = false, Content = new TextBlock { Text = page ?? "I4Host", Margin = new Thickness(40) } };
            splash.Show();
            Prop.SplashScreen = splash;
            if (Directory.Exists(Prop.AppDictionariesAPath))
            {
                foreach (string file in Directory.GetFiles(Prop.AppDictionariesAPath, "*.xaml"))
                {
                    Func.LoadResourceDictionary(file);
                }
            }

            HostWindow window = new HostWindow();
            window.Title = Func.GetResource("App.Name", page ?? "I4Host").ToString();
            window.I4F_MainWindowTitle.Content = Prop.MainWindowTitle = window.Title;
            app.MainWindow = window;
            Prop.MainWindow = window;
            Raise(Status.ComponentsReady);
            if (page != null)
            {
                Type type = types.FirstOrDefault(t => t.FullName == page) ?? types.First(t => t.Name == page);
                Prop.MainPage = (FrameworkElement)Activator.CreateInstance(type);
                window.PageHost.Content = Prop.MainPage;
            }
            Raise(Status.MainWindowReady);
            Run(Prop.CommandLineArguments, true);
            ready.Set();
            window.Loaded += (s, e) => Raise(Status.MainLoaded);
            EventHandler activated = null;
            activated = (s, e) =>
            {
                window.Activated -= activated;
                Raise(Status.MainWindowActived);
            };
            window.Activated += activated;
            if (Prop.IsShowMainWindow)
            {
                window.Show();
                Func.CloseSplashScreen();
            }
            app.Run();
        }

        private static void ReadSettings()
        {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (!File.Exists(config))
            {
                return;
            }
            foreach (XElement setting in XDocument.Load(config).Descendants("setting"))
            {
                string value = (string)setting.Element("value");
                switch ((string)setting.Attribute("name"))
                {
                    case "AppID":
                        Prop.AppID = value;
                        Prop.AppUsersRootPath = Prop.AppGlobalRootPath + value + Path.DirectorySeparatorChar;
                        break;
                    case "ServiceKey":
                        Prop.AppServiceKey = value;
                        break;
                    case "AppManager":
                        Prop.AppManagerPath = value;
                        break;
                    case "AppBinaryEncoding":
                        Func.SetAppProperty("AppBinaryEncoding", value);
                        break;
                    // A copy of the host under another name (e.g. UpdateI4Framework.exe) names its
                    // parts and page here, since its caller passes only the page's own arguments.
                    case "Parts":
                        if (types.Count == 0)
                        {
                            foreach (string part in value.Split(','))
                            {
                                Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, part.Trim()));
                            }
                        }
                        break;
                    case "Page":
                        page = page ?? value;
                        break;
                }
            }
        }

        /// <summary>Takes the mutex of the program; an owner that ended without letting it go leaves it to this start.</summary>
        private static bool Own()
        {
            try
            {
                return instance.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }

        /// <summary>
        /// Hands `run &lt;appId&gt;[,&lt;appId&gt;...] [argument...]` to the page as the message I4_APP_RUN with
        /// {"run", appId, argument...}, one per app; the program's own start marks them "First".
        /// </summary>
        private static void Run(string[] arguments, bool own)
        {
            if (arguments.Length < 2 || arguments[0] != "run")
            {
                return;
            }
            foreach (string appId in arguments[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] list = own ? new[] { "run", appId, "First" } : new[] { "run", appId }.Concat(arguments.Skip(2)).ToArray();
                Func.SendMessage(null, MessageType.Normal, list, "I4_APP_RUN");
            }
        }

        /// <summary>Sends the arguments to the running start of the program; true when its page took them.</summary>
        private static bool HandOver(string name, string[] arguments)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.InOut))
                {
                    client.Connect(10000);
                    BinaryWriter writer = new BinaryWriter(client);
                    writer.Write(arguments.Length);
                    foreach (string argument in arguments)
                    {
                        writer.Write(argument);
                    }
                    writer.Flush();
                    return client.ReadByte() == 1;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException)
            {
                Func.SystemLogger(LogStatus.ERROR, "I4Host.Program", "[HandOver] " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Takes the arguments of the later starts once MainWindowReady has run, hands them to the page when it
        /// takes I4_APP_RUN, and then answers whether it did.
        /// </summary>
        private static void Listen(string name, Dispatcher dispatcher)
        {
            try
            {
                while (true)
                {
                    using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.InOut))
                    {
                        server.WaitForConnection();
                        try
                        {
                            BinaryReader reader = new BinaryReader(server);
                            string[] arguments = new string[reader.ReadInt32()];
                            for (int i = 0; i < arguments.Length; i++)
                            {
                                arguments[i] = reader.ReadString();
                            }
                            ready.WaitOne();
                            bool taken = Func.IsRegistered("I4_APP_RUN");
                            if (taken)
                            {
                                dispatcher.Invoke(new Action(() => Run(arguments, false)));
                            }
                            server.WriteByte(taken ? (byte)1 : (byte)0);
                            server.WaitForPipeDrain();
                        }
                        catch (IOException ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, "I4Host.Program", "[Listen] " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, "I4Host.Program", "[Listen] " + ex.Message);
            }
        }

        private static void Load(string file)
        {
            Assembly part = Assembly.LoadFrom(Path.GetFullPath(file));
            try
            {
                types.AddRange(part.GetTypes());
            }
            catch (ReflectionTypeLoadException ex)
            {
                types.AddRange(ex.Types.Where(t => t != null));
            }
        }

        /// <summary>Calls every static I4EventInitialize(I4EventArgs) of the loaded assemblies with the status.</summary>
        private static void Raise(Status status)
        {
            foreach (Type type in types)
            {
                MethodInfo method = type.GetMethod("I4EventInitialize", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(I4EventArgs) }, null);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(null, new object[] { new I4EventArgs(status) });
                }
                catch (TargetInvocationException ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, type.FullName, "[I4EventInitialize] " + status + " " + ex.InnerException);
                }
            }
        }
    }
}
