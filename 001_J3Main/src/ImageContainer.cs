/*
 * When the left mouse button is released over an Image in this container, the image source is
 * opened with the system shell, unless its URI text starts with "pack", which marks an application
 * resource.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace J3Main
{
    public class ImageContainer : ContentControlBase
    {
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            string strFilePath = string.Empty;
            string strBaceDir = "";
            
            Image view = e.MouseDevice.Target as Image;

            if (view != null && view.Source != null)
            {
                strFilePath = view.Source.ToString();

                if (strFilePath.Substring(0, 4) != "pack")
                {
                    try
                    {
                        // If the shell cannot open the path, the Win32Exception is ignored.
                        System.Diagnostics.Process.Start(strBaceDir + strFilePath);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }
            }
        }
    }
}
