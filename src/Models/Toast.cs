/*
 * A Label that can remove itself from its parent after a delay.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace soldavik.Models
{
    public class Toast : Label
    {
        public Toast() { }

        /// <summary>
        /// A background thread sleeps for the given time and then queues the removal on the UI
        /// dispatcher. If the toast is not in a Panel by then, nothing happens.
        /// </summary>
        public void SetTimeClose(TimeSpan time)
        {
            new Thread(() =>
            {
                Thread.Sleep(time);
                if (Parent is Panel)
                {
                    Dispatcher.BeginInvoke(new Action(() => { (Parent as Panel).Children.Remove(this); }));
                }
            }) { IsBackground = true }.Start();
        }
    }
}
