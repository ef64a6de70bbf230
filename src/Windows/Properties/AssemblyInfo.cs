// log4net reads log4net.config, copied beside the program, when the program asks for its first logger.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]
