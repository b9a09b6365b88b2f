// log4net reads its settings (the log file) from the program's .config file, beside the program.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "TickDownloader.exe.config", Watch = true)]
