/*
 * Splash window that closes itself the first time its Timer_Tick handler runs.
 */
using System;
using System.Windows;

namespace velneTo.View
{
    public partial class SplashView : Window
    {
        public SplashView()
        {
            InitializeComponent();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
