// log4net reads its configuration (the log4net section of App.config) when the service first logs
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
