/*
 * Help window that pages through a fixed list of twenty bundled images, tracked by a zero-based
 * page index. The forward and back handlers move the index, reload the image and toggle the Back
 * and Next buttons. On the last page the image's left-button-up subscription to nextPage is
 * removed, and it is added again when stepping back to page 18.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Obvivel.Gui.Controls;
using Obvivel.Gui.Utilities;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : MetroWindow
    {
        private int _currentPageNumber;
        /// <summary>
        /// Indexes 0 to 19 map to these pack URIs; the hard-coded limits 19 and 18 in the handlers
        /// assume exactly twenty entries.
        /// </summary>
        List<string> imageSources = new List<string>() { "pack://application:,,,/Resources/HelpImages/Standard 00.png",
            "pack://application:,,,/Resources/HelpImages/Standard 01.png",
            "pack://application:,,,/Resources/HelpImages/Standard 02.png",
            "pack://application:,,,/Resources/HelpImages/Standard 03.png",
            "pack://application:,,,/Resources/HelpImages/Standard 04.png",
            "pack://application:,,,/Resources/HelpImages/Standard 05.png",
            "pack://application:,,,/Resources/HelpImages/Standard 06.png",
            "pack://application:,,,/Resources/HelpImages/Standard 07.png",
            "pack://application:,,,/Resources/HelpImages/Standard 08.png",
            "pack://application:,,,/Resources/HelpImages/Standard 09.png",
            "pack://application:,,,/Resources/HelpImages/Standard 10.png",
            "pack://application:,,,/Resources/HelpImages/Standard 11.png",
            "pack://application:,,,/Resources/HelpImages/Standard 12.png",
            "pack://application:,,,/Resources/HelpImages/Standard 13.png",
            "pack://application:,,,/Resources/HelpImages/Standard 14.png",
            "pack://application:,,,/Resources/HelpImages/Standard 15.png",
            "pack://application:,,,/Resources/HelpImages/Standard 16.png",
            "pack://application:,,,/Resources/HelpImages/Standard 17.png",
            "pack://application:,,,/Resources/HelpImages/Standard 18.png",
            "pack://application:,,,/Resources/HelpImages/Standard 19.png",
        };
        
        public HelpView()
        { 
            InitializeComponent();
            _currentPageNumber = 0;
            UpdateImage();
        }
        
        private void nextPage(object sender, RoutedEventArgs e)
        {
            _currentPageNumber++;
            UpdateImage();
            // Index 19 is the last page, so Next is hidden there; for example, from 18 the index
            // becomes 19 and the else branch runs.
            if (_currentPageNumber < 19)
            {
                BackButton.Visibility = Visibility.Visible;
                NextButton.Visibility = Visibility.Visible;
            }
            else
            {
                NextButton.Visibility = Visibility.Hidden;
                // Unsubscribing keeps an image click on the last page from incrementing to 20,
                // which would be out of range in UpdateImage.
                HelpImage.MouseLeftButtonUp -= nextPage;
            }
        }
        private void previousPage(object sender, RoutedEventArgs e)
        {
            _currentPageNumber--;
            UpdateImage();
            // Stepping back from 19 lands on 18, the only point where the removed image-click
            // handler is restored, so it is added once per return from the last page.
            if (_currentPageNumber == 18)
            {
                HelpImage.MouseLeftButtonUp += nextPage;
            }
            if (_currentPageNumber > 0)
            {
                BackButton.Visibility = Visibility.Visible;
                NextButton.Visibility = Visibility.Visible;
            }
            else
            {
                BackButton.Visibility = Visibility.Hidden;
            }
        }
        private void UpdateImage()
        {
            // Each call builds a new BitmapImage from the pack URI, and an index outside 0 to 19
            // throws ArgumentOutOfRangeException.
            HelpImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageSources[_currentPageNumber]));

        }
    }
}
