/*
 * A user control that shows six images in the DevExpress layout control layoutImages. On load,
 * Refresh_Clear fills it with six copies of a bundled placeholder image. Refresh later replaces
 * them with the files named in a DataRow's pic1 to pic6 columns, and the placeholder takes the
 * place of any empty or missing file. Both methods build a fresh list and swap it in as
 * ItemsSource. The size handler adjusts how a maximized item keeps its proportions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;

namespace J3Main
{
    /// <summary>
    /// Interaction logic for ImageCalleryWindow.xaml
    /// </summary>
    public partial class ImageCalleryWindow : UserControl
    {
        public ImageCalleryWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A finite new width keeps the width and sets the height to NaN, while an infinite width
        /// does the reverse. For example, 300×Infinity keeps width 300 and clears the height.
        /// </summary>
        private void layoutImagesItemsSizeChanged(object sender, ValueChangedEventArgs<Size> e)
        {
            // Size is a struct, so this is a local copy, and it only takes effect when assigned
            // back below.
            Size cur = layoutImages.MaximizedElementOriginalSize;
            if (!Double.IsInfinity(e.NewValue.Width))
                cur.Height = Double.NaN;
            else
                cur.Width = Double.NaN;
            layoutImages.MaximizedElementOriginalSize = cur;
        }
        
        private void LayoutImages_OnLoaded(object sender, RoutedEventArgs e)
        {
            
            // Placeholders stay on screen until Refresh supplies a DataRow.
            Refresh_Clear();
        }

        public void Refresh_Clear()
        {
            // Clearing ItemsSource first makes the control drop the old list before the new one
            // arrives.
            this.layoutImages.ItemsSource = null;
            List<BitmapImage> li = new List<BitmapImage>();

            // Six slots match the six pic columns read by Refresh.
            for (int i = 0; i < 6; i++) {
                li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
            }
            this.layoutImages.ItemsSource = li;
        }

        public void Refresh( DataRow _nRow)
        {
            this.layoutImages.ItemsSource = null;
            List<BitmapImage> li = new List<BitmapImage>();

            // With an empty prefix, each column value must be an absolute URI on its own, or new
            // Uri throws UriFormatException.
            string m_Starturl = "";

            // A DBNull value also gives an empty string here, so null columns get the placeholder
            // too. A missing column name makes the DataRow indexer throw ArgumentException.
            if (_nRow["pic1"].ToString() == "")
                li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
            else
            {
                Uri _pic1 = new Uri(m_Starturl + _nRow["pic1"].ToString());
                // LocalPath turns a file URI into a file system path. A file that does not exist
                // gets the placeholder, so each column always adds exactly one image.
                if(File.Exists(_pic1.LocalPath.ToString()) == false)
                    li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
                else
                    li.Add(new BitmapImage(_pic1));
            }

            // pic2 through pic6 repeat the same rule, so list positions 0 to 5 follow pic1 to
            // pic6.
            if (_nRow["pic2"].ToString() == "")
                li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
            else
            {
                Uri _pic2 = new Uri(m_Starturl + _nRow["pic2"].ToString());
                if (File.Exists(_pic2.LocalPath.ToString()) == false)
                    li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
                else
                    li.Add(new BitmapImage(_pic2));
            }

            if (_nRow["pic3"].ToString() == "")
                li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
            else
            {
                Uri _pic3 = new Uri(m_Starturl + _nRow["pic3"].ToString());
                if (File.Exists(_pic3.LocalPath.ToString()) == false)
                    li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
                else
                    li.Add(new BitmapImage(_pic3));
            }

            if (_nRow["pic4"].ToString() == "")
                li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
            else
            {
                Uri _pic4 = new Uri(m_Starturl + _nRow["pic4"].ToString());
                if (File.Exists(_pic4.LocalPath.ToString()) == false)
                    li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
                else
                    li.Add(new BitmapImage(_pic4));
            }

            if (_nRow["pic5"].ToString() == "")
                li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
            else
            {
                Uri _pic5 = new Uri(m_Starturl + _nRow["pic5"].ToString());
                if (File.Exists(_pic5.LocalPath.ToString()) == false)
                    li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
                else
                    li.Add(new BitmapImage(_pic5));
            }

            if (_nRow["pic6"].ToString() == "")
                li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
            else
            {
                Uri _pic6 = new Uri(m_Starturl + _nRow["pic6"].ToString());
                if (File.Exists(_pic6.LocalPath.ToString()) == false)
                    li.Add(new BitmapImage(new Uri(@"/Images/galbelio_로고_32.png", UriKind.Relative)));
                else
                    li.Add(new BitmapImage(_pic6));
            }
            // The finished six-item list becomes the new source and replaces whatever was shown
            // before.
            this.layoutImages.ItemsSource = li;
        }
    }
}
