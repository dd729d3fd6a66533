/*
 * A WPF window that shows a message and, when given a positive number of seconds, closes itself
 * after that delay. The timer is created in the constructor but started only on Loaded, so the
 * countdown runs from when the window appears. The single tick stops the timer before closing the
 * window. With zero or fewer seconds no timer is created, and the window stays open until it is
 * closed some other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ArduinoToMelbetraAAOBridge
{
	/// <summary>
	/// Interaction logic for TimedMessageBox.xaml
	/// </summary>
	public partial class TimedMessageBox : Window
	{
		DispatcherTimer shutdownTimer;

		public TimedMessageBox(string message, int seconds)
		{
			InitializeComponent ();
			this.Loaded += new RoutedEventHandler(TimedMessageBox_Loaded);
			this.lbContent.Content = message;
			if (seconds > 0) { 
				shutdownTimer = new DispatcherTimer ();
				// The TimeSpan arguments are days, hours, minutes and seconds.
				shutdownTimer.Interval = new TimeSpan (0, 0, 0, seconds);
				shutdownTimer.Tick += new EventHandler (ShutdownTimer_Tick);
			}
		}

		void ShutdownTimer_Tick (object sender, EventArgs e)
		{
			shutdownTimer.Stop ();
			this.Close ();
		}

		void TimedMessageBox_Loaded (object sender, RoutedEventArgs e)
		{
			if (shutdownTimer != null) { 
				shutdownTimer.Start ();
			}
		}
	}
}
