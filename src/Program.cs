using System;
using System.Windows.Forms;
using static ExpertM4.Common;


namespace ExpertM4
{
	static class Program
	{
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();


		/// <summary>
		/// Главная точка входа для приложения.
		/// </summary>
		[STAThread]
		static void Main()
		{
            logger.Trace("Log level Trace enabled");
            logger.Info("Log level Info enabled");
            logger.Debug("Log level Debug enabled");
            logger.Warn("Log level Warn enabled");
            logger.Error("Log level Error enabled");
            logger.Fatal("Log level Fatal enabled");
            logger.Info("Product Version: {0}", Application.ProductVersion);
            logger.Info("Conf file patch: {0}", AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            // OpenTK must be initialised before any OpenTK window or GL context is created by the
            // main form.
            OpenTK.Toolkit.Init();

            if (OpenTK.Configuration.RunningOnWindows)
			{
				logger.Info("ОС семейства Windows, разрядность {0}, разрядность процесса {1}", Environment.Is64BitOperatingSystem ? "x64" : "x86", Environment.Is64BitProcess ? "x64" : "x86");

				// The native library folder must be set before the first native call loads those
				// libraries, so their bitness matches the process.
				if (Environment.Is64BitProcess)
				{
					Common.SetDllDirectory(Application.StartupPath + @"\x64\");
				}
				else
				{
					Common.SetDllDirectory(Application.StartupPath + @"\x86\");
				}
			}

			//При использовании необработанного исключения потока или диспетчера исключений не вызываются предоставленные обработчики событий.
			//Для обработки необработанных исключений в приложениях Windows Forms рекомендуется использовать следующие подходы:
			//1.Обработайте событие Application.ThreadException.
			//2.Для обработки исключений в приложении можно создать класс с диспетчером исключений (с помощью конструкций try / catch / finally).
			//3.Установите для свойства System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException)
			//  режим CatchException перед запуском приложения. Диспетчер исключений вызывает обработчик необработанных исключений этого домена приложения
			//  (обработчики, соответствующие событию AppDomain.UnhandledException).
			//  Можно предоставить делегат обработчика необработанных исключений путем регистрации обработчика перед обработкой события диспетчером исключений.

			// подпишемся на необработанное исключение в ДОМЕНЕ
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
			
			// Появилась в .Net Framework ver 2.0
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

			// Visual styles and text rendering settings must be applied before the first window is
			// created.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// Подпишемся на необработанное исключение в ПРИЛОЖЕНИИ
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			// Подписка требуется до Application.Run
			Application.Run(new MainForm());
			// This unsubscribes using a new delegate instance. It removes the handler because
			// delegates with the same static target compare equal.
			Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            NLog.LogManager.Flush();
            // Clearing the configuration flushes and closes all NLog targets before the process
            // exits.
            NLog.LogManager.Configuration = null;
        }

		static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
            logger.Fatal("Unhandled exception: {0}", e.ExceptionObject);

            // Flush right away, because the process may end as soon as this handler returns.
            NLog.LogManager.Flush();
        }

		static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
            logger.Fatal("Thread exception: {0}", e.Exception.ToString());

            NLog.LogManager.Flush();

			// The message box blocks until the user closes it. After that the application shuts
			// down on the first unhandled UI exception.
			MessageBox.Show(e.Exception.Message, "Необработанное исключение потока", MessageBoxButtons.OK, MessageBoxIcon.Error);

			Application.Exit();
		}

	}
}
