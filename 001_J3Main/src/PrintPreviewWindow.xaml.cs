/*
 * Shows a page-by-page preview of a Document in a WPF window and sends it to a printer, to a mail
 * flow, or to PDF files. Nothing is drawn until InitializeDocument has created the Document and
 * set m_PageLoading, so m_PageCount and the option flags must be set before it is called. After
 * that, every page change goes through the pageSpinner text, whose TextChanged handler clamps the
 * number and redraws the shared pageCanvas from the current page's line, text and border lists.
 * The Line, Text and Border helpers build those canvas elements from millimetre coordinates
 * converted by Mm2Pixel. Print draws every page once, picks the queue named in m_PrintName,
 * applies the page range and copy count, and prints through a Paginator. CaptureCanvas renders
 * each page to a PNG and wraps the images into PDFs.
 */
using J3Main.BaseClasses;
using MjLib;
using MjWpfForms;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace J3Main
{
    public partial class PrintPreviewWindow : Window
    {
        /// <summary>
        /// Built by InitializeDocument; every draw, print and capture reads its CurrentPage, so it
        /// must exist before the spinner or any of those methods is used.
        /// </summary>
        Document document;

        /// <summary>
        /// Per-window user settings, loaded in the constructor and handed to GMod's common load and
        /// closing routines.
        /// </summary>
        MjLib.IConfigManager m_cfgForm;

        /// <summary>
        /// Caller-set options: m_bPrintBack lets DrawPagein include line and text elements,
        /// m_bPreviewSkip prints as soon as the content is rendered, m_bTwoCopy asks for two
        /// copies, and m_sendMail turns the print button into one that only closes with
        /// DialogResult true.
        /// </summary>
        public bool m_bPrintBack, m_bPreviewSkip, m_bTwoCopy, m_sendMail;

        public Document Document
        {
            get { return document; }
        }

        public Canvas PageCanvas
        {
            get { return pageCanvas; }
        }

        /// <summary>
        /// Number of pages InitializeDocument adds; also the upper bound for the spinner and the
        /// next-page button.
        /// </summary>
        public int m_PageCount { get; set; }

        /// <summary>
        /// Full name of the target print queue; starts as the default queue's name and is matched
        /// against local and connected queues in Print.
        /// </summary>
        public string m_PrintName { get; set; }

        /// <summary>
        /// Receipt is fixed at 4, so FAXMAIL is 5; CaptureCanvas gives a file-name prefix only to
        /// BillPrint, CustomerLedger, Estimate and Receipt.
        /// </summary>
        public enum PrintType { BillPrint, CustomerLedger, Estimate, PDF, Receipt = 4, FAXMAIL }

        public PrintPreviewWindow(bool _isShowPrintBtn = true)
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);

            // The default queue is read once here; Print later looks this name up again among all
            // local and connected queues.
            PrintQueue pq = new LocalPrintServer().DefaultPrintQueue;
            m_PrintName = pq.FullName;

            m_bPrintBack = true;
            m_bPreviewSkip = false;
            m_bTwoCopy = false;
            m_sendMail = false;

            if (_isShowPrintBtn == false)
            {
                // Hidden keeps the button's layout space, unlike Collapsed.
                btnPrint.Visibility = Visibility.Hidden;
            }
        }

        public void InitializeDocument()
        {
            // Pages are added with indices 0 to m_PageCount - 1; with m_PageCount 0 the document
            // stays empty.
            document = new Document();
            // Until this flag is set, pageSpinner_TextChanged ignores text changes.
            m_PageLoading = true;
            for (int i = 0; i < m_PageCount; i++)
            {
                document.AddPage(i);
                // Because m_PageLoading is already true, each assignment runs
                // pageSpinner_TextChanged, which clamps the number and redraws the canvas.
                pageSpinner.Text = (document.CurrentPageIndex + 1).ToString();
            }
        }

        #region
        /// <summary>
        /// 폼 필수 온로드
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load routine reports failure the window closes straight away and the
            // mail-mode setup below is skipped.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }
            if (m_sendMail)
            {
                lblPrint.Content = "메일전송(F2)";
                // In mail mode no page range applies, so the range panel is removed.
                dplPrintPageSetting.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 폼 필수 언로드
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        #endregion
        /// <summary>
        /// 폼 내부 단축키
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:

                    // Control+F2와 구분
                    // Modifiers가 Notiong이 아닐 경우 Ctrl,Alt,Shift 중 하나를 누른 것이다.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnPrint);
                        // Marking the key handled stops the tunnelling event from reaching the
                        // focused control as an ordinary key press.
                        e.Handled = true;
                    }
                    break;

                default:
                    break;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Setting the spinner text triggers pageSpinner_TextChanged, so page 1 is drawn once
            // the content has rendered, provided InitializeDocument has run.
            pageSpinner.Text = "1";

            if (m_bPreviewSkip)
            {
                // With preview skipping, printing starts straight after the first render without
                // waiting for the user.
                Print();
            }
        }

        public static double Mm2Pixel(double _dMM)
        {
            // PrintControl is treated as pixels per inch and 25.4 is millimetres per inch; if the
            // setting were 96, 10 mm would give 10 × 96 / 25.4 ≈ 37.8 pixels.
            double dPrintControl = Properties.Settings.Default.PrintControl / 25.4;
            return _dMM * dPrintControl;
        }

        public Line Line(double x1, double y1, double x2, double y2, Color color, int iThick = 1)
        {
            Line line = new Line();
            // Thickness is used as given, not converted from millimetres like the coordinates.
            line.StrokeThickness = iThick;
            line.Stroke = new SolidColorBrush(color);
            line.X1 = Mm2Pixel(x1);
            line.X2 = Mm2Pixel(x2);
            line.Y1 = Mm2Pixel(y1);
            line.Y2 = Mm2Pixel(y2);
            return line;
        }

        public TextBlock Text(double x, double y, string text, Color color, double isize = 12, bool bold = false)
        {
            TextBlock block = new TextBlock();
            block.Text = text;
            block.Foreground = new SolidColorBrush(color);
            // Font size is in WPF units as given; only the position is converted from millimetres.
            block.FontSize = isize;
            block.FontWeight = FontWeights.Normal;

            if (bold == true)
            {
                block.FontWeight = FontWeights.Bold;
            }

            block.SetValue(Canvas.LeftProperty, Mm2Pixel(x));
            block.SetValue(Canvas.TopProperty, Mm2Pixel(y));
            return block;
        }
        /// <summary>
        /// Builds a fixed-size box at (x, y) with size (w, h) in millimetres; normally it wraps a
        /// TextBlock, but with bitmap true the text is taken as an image path and the returned
        /// border stays empty.
        /// </summary>
        public Border Border(double x, double y, double w, double h, string text, Color color, double isize = 12, TextAlignment textalignment = TextAlignment.Left, bool bold = false, bool bitmap = false, bool bBack = false, bool bWrap = true)
        {
            FontFamily fontfam = new FontFamily("굴림체");

            Border border = new Border();
            TextBlock block = new TextBlock();
            if (bitmap == false)
            {
                block.Text = text;
                block.Foreground = new SolidColorBrush(color);
                block.FontSize = isize;
                block.FontFamily = fontfam;
                block.FontWeight = FontWeights.Normal;

                if (bWrap == true)
                {
                    block.TextWrapping = System.Windows.TextWrapping.Wrap;
                }
                else
                {
                    block.TextWrapping = System.Windows.TextWrapping.NoWrap;
                }

                if (bold == true)
                {
                    block.FontWeight = FontWeights.Bold;
                }
                block.TextAlignment = textalignment;
                if (bBack == true)
                {
                    block.Background = new SolidColorBrush(color);
                }
                // Within the fixed border height this centres the text vertically.
                block.VerticalAlignment = VerticalAlignment.Center;
                border.Child = block;
            }
            else
            {
                // A null or empty path loads no image; the empty border is still sized and placed
                // below.
                if (text != null && text != string.Empty)
                {
                    // Uri(string) needs an absolute path or URI, otherwise it throws
                    // UriFormatException.
                    Uri imgUri = new Uri(text);

                    // Only two image slots exist: the first image fills imgSeal, and every later
                    // one goes into imgSeal2, replacing what was there.
                    if (imgSeal.Source == null)
                    {
                        imgSeal.Source = new BitmapImage(imgUri);
                        imgSeal.Width = Mm2Pixel(w);
                        imgSeal.Height = Mm2Pixel(h);
                        // The image is placed by a translate transform in pixels converted from
                        // the same millimetre values as the border.
                        imgSeal.RenderTransform = new TranslateTransform(Mm2Pixel(x), Mm2Pixel(y));
                    }
                    else
                    {
                        imgSeal2.Source = new BitmapImage(imgUri);
                        imgSeal2.Width = Mm2Pixel(w);
                        imgSeal2.Height = Mm2Pixel(h);
                        imgSeal2.RenderTransform = new TranslateTransform(Mm2Pixel(x), Mm2Pixel(y));
                    }
                }
            }
            // Size and position apply in both modes, so the border always occupies its box on the
            // canvas.
            border.Width = Mm2Pixel(w);
            border.Height = Mm2Pixel(h);
            border.SetValue(Canvas.LeftProperty, Mm2Pixel(x));
            border.SetValue(Canvas.TopProperty, Mm2Pixel(y));
            return border;
        }
        /// <summary>
        /// 콤마 표시
        /// </summary>
        public string SetComma(string argNum)
        {
            string strRes = string.Empty;
            // Only the integer part is grouped; digits after the point are kept as written, so
            // "1234567.50" becomes "1,234,567.50" and "1234" becomes "1,234". double.Parse throws
            // FormatException on non-numeric input.
            if (argNum.Contains("."))
            {
                int point_length = argNum.Substring(argNum.IndexOf('.')).Length;
                char[] delimiters = new char[] { '.' };  //구분문자

                string[] arrNum = argNum.Split(delimiters);
                // The #,0 format inserts group separators and shows no decimals; the part before
                // the point is whole, so nothing is rounded.
                string frontFormat = string.Format("{0:#,0}", double.Parse(arrNum[0]));
                strRes = string.Format("{0}.{1}", frontFormat, arrNum[1]);

            }
            else
            {
                string frontFormat = string.Format("{0:#,0}", double.Parse(argNum));
                strRes = string.Format("{0}", frontFormat);
            }
            return strRes;
        }

        /// <summary>
        /// Gate for pageSpinner_TextChanged; set only by InitializeDocument.
        /// </summary>
        private bool m_PageLoading = false;

        private void pageSpinner_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A FormatException raised while handling the text, such as from partial input, is
            // swallowed and the canvas keeps its current drawing.
            try
            {
                if (m_PageLoading)
                {
                    // Out-of-range numbers are clamped, and assigning Text re-enters this handler
                    // with the clamped value; with 5 pages, typing 9 gives "5" and typing 0 gives
                    // "1".
                    if (pageSpinner.Value > m_PageCount)
                    {
                        pageSpinner.Text = m_PageCount.ToString();
                    }

                    if (pageSpinner.Value <= 0)
                    {
                        pageSpinner.Text = "1";
                    }

                    // The spinner shows 1-based numbers while the document index is 0-based.
                    document.CurrentPageIndex = (int)pageSpinner.Value - 1;
                    DrawPage();
                }
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// Draws page _page (0-based) and moves the document's current index to it; lines and texts
        /// are drawn only when m_bPrintBack is true, border elements always, so turning it off
        /// leaves just the boxes.
        /// </summary>
        public void DrawPagein(int _page)
        {
            document.CurrentPageIndex = _page;

            // A page's elements are reused on every draw; clearing first detaches them, since a
            // WPF element can have only one visual parent.
            pageCanvas.Children.Clear();
            BaseClasses.Page page = document.CurrentPage;

            if (m_bPrintBack)
            {
                foreach (CanvasObjectLine clObject in page._CanvasLineList)
                {
                    pageCanvas.Children.Add(clObject.lineObj);
                }
                foreach (CanvasObjectText ctObject in page._CanvasTextList)
                {
                    pageCanvas.Children.Add(ctObject.textObj);
                }
            }

            foreach (CanvasObjectBorder cbObject in page._CanvasBorderList)
            {
                pageCanvas.Children.Add(cbObject.BorderObj);
            }
        }

        /// <summary>
        /// Like DrawPagein for the current page, but always includes lines and texts; the spinner
        /// handler and CaptureCanvas use it.
        /// </summary>
        public void DrawPage()
        {
            pageCanvas.Children.Clear();
            BaseClasses.Page page = document.CurrentPage;

            foreach (CanvasObjectLine clObject in page._CanvasLineList)
            {
                pageCanvas.Children.Add(clObject.lineObj);
            }
            foreach (CanvasObjectText ctObject in page._CanvasTextList)
            {
                pageCanvas.Children.Add(ctObject.textObj);
            }
            foreach (CanvasObjectBorder cbObject in page._CanvasBorderList)
            {
                pageCanvas.Children.Add(cbObject.BorderObj);
            }
        }

        public void Refresh()
        {
            // Each assignment fires pageSpinner_TextChanged, which draws that page, so every page
            // is drawn once and the last page is left on the canvas.
            for (int i = 1; i <= document.PageCount; i++)
            {
                pageSpinner.Text = i.ToString();

                FloatMsg.ShowMoment();
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The zoom returns to 1:1 before printing or closing for mail.
            StBaseSet();
            if (m_sendMail)
            {
                // In mail mode nothing is printed here; the window closes and reports true to the
                // code that opened it.
                DialogResult = true;
                Close();
            }
            else
            {
                Print();
            }
        }


        private void Print()
        {
            // Every page is drawn once through the spinner before printing starts.
            Refresh();

            // The dialog is never shown; it only carries the queue, page range and print ticket to
            // PrintDocument, so output goes straight to the chosen queue.
            System.Windows.Controls.PrintDialog Printdlg = new PrintDialog();
            Printdlg.PageRangeSelection = PageRangeSelection.AllPages;
            Printdlg.UserPageRangeEnabled = true;

            // 프린터 설정
            EnumeratedPrintQueueTypes[] enumerationFlags = { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };
            PrintServer printServer = new PrintServer();
            PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues(enumerationFlags);

            // If no queue has the stored name, the dialog's own default queue is kept.
            foreach (PrintQueue _pq in printQueuesOnLocalServer)
            {
                if (_pq.FullName == m_PrintName)
                {
                    Printdlg.PrintQueue = _pq;
                    break;
                }
            }

            int iSPage = 0;
            int iEPage = 0;
            // An empty start box means page 1 and an empty end box means the last page;
            // non-numeric text makes int.Parse throw.
            if (txtSPage.Text.Equals(string.Empty))
            {
                iSPage = 1;
            }
            else
            {
                iSPage = int.Parse(txtSPage.Text);
            }
            if (txtEPage.Text.Equals(string.Empty))
            {
                iEPage = document.PageCount;
            }
            else
            {
                iEPage = int.Parse(txtEPage.Text);
            }

            // The typed range is used only when the page-setting box is ticked; otherwise all
            // pages are printed.
            if (chkPrintPageSetting.IsChecked == true)
            {
                Printdlg.PageRange = new PageRange(iSPage, iEPage);
            }
            else
            {
                Printdlg.PageRange = new PageRange(1, document.PageCount);
            }

            // Setting DialogResult on a window opened with ShowDialog closes it; this happens
            // before the print call below.
            this.DialogResult = true;

            // When preview is skipped two copies are forced; in preview mode the count is raised
            // only from 1 to 2, so a higher count already in the ticket stays.
            if (m_bPreviewSkip)
            {
                Paginator paging = new Paginator(this, Printdlg.PageRange);
                if (m_bTwoCopy)
                {
                    Printdlg.PrintTicket.CopyCount = 2;
                }

                Printdlg.PrintDocument(paging, "인쇄");
            }
            else
            {
                Paginator paging = new Paginator(this, Printdlg.PageRange);
                if (m_bTwoCopy)
                {
                    if (Printdlg.PrintTicket.CopyCount == 1)
                    {
                        Printdlg.PrintTicket.CopyCount = 2;
                    }
                }

                Printdlg.PrintDocument(paging, "인쇄");
            }
        }

        /// <summary>
        /// 파일명 특수문자 변경 \ / : * ? " &lt; &gt; |
        /// </summary>
        public string[] SpecialCharChange(string[] _value)
        {
            // Removes \ / : ? < > | " * from each non-empty entry, so "A/B:C" becomes "ABC"; the
            // array is changed in place and also returned, which lets CaptureCanvas ignore the
            // return value.
            for (int i = 0; i < _value.Length; i++)
            {
                if (_value[i] != "")
                {
                    _value[i] = _value[i].Replace(@"\", "");
                    _value[i] = _value[i].Replace(@"/", "");
                    _value[i] = _value[i].Replace(@":", "");
                    _value[i] = _value[i].Replace(@"?", "");
                    _value[i] = _value[i].Replace(@"<", "");
                    _value[i] = _value[i].Replace(@">", "");
                    _value[i] = _value[i].Replace(@"|", "");
                    _value[i] = _value[i].Replace(@"""", "");
                    _value[i] = _value[i].Replace(@"*", "");
                }
            }

            return _value;
        }

        /// <summary>
        /// Renders pages to PNG files and bundles them into one PDF per entry of _comp_name, or a
        /// single PDF when it is null, and returns the PDF paths; _comp_name is cleaned in place,
        /// so the caller's array changes too.
        /// </summary>
        public string[] CaptureCanvas(PrintType _type, int[] _pageCount = null, string[] _comp_name = null)
        {
            // Output goes to ExpBillPrint under the application base directory, created if
            // missing.
            string folder = AppDomain.CurrentDomain.BaseDirectory + @"ExpBillPrint";
            if (Directory.Exists(folder) == false)
            {
                Directory.CreateDirectory(folder);
            }
            // Common stem for the intermediate PNG files; the timestamp has one-second resolution.
            string Filename = folder + @"\Exp" + DateTime.Now.ToString("yyMMdd_HHmmss");

            ArrayList aryList = new ArrayList();
            int iPagenum = 0;
            
            if (_comp_name != null)
            {
                SpecialCharChange(_comp_name);
            }

            string[] sFname = new string[_comp_name == null ? 1 : _comp_name.Length];
            int idx = 0;

            string strpre = string.Empty;
            // PDF and FAXMAIL keep an empty prefix.
            if (_type == PrintType.BillPrint)
            {
                strpre = "청구서_";
            }
            else if (_type == PrintType.CustomerLedger)
            {
                strpre = "원장_";
            }
            else if (_type == PrintType.Estimate)
            {
                strpre = "견적서_";
            }
            else if (_type == PrintType.Receipt)
            {
                strpre = "거래명세서_";
            }
            

            // PDF names are prefix + company name + timestamp, one per name; without names a
            // single temp file is made.
            if (_comp_name == null)
            {
                sFname[0] = folder + @"\" + strpre + @"temp_"  + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf";
            }
            else if (_comp_name.Length == 1)
            {
                sFname[0] = folder + @"\" + strpre + _comp_name[0] + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf";
            }
            else
            {
                foreach (string name in _comp_name)
                {
                    sFname[idx++] = folder + @"\" + strpre + name + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf";
                }
            }

            // When _pageCount is given, pages are taken from the document in sequence across all
            // files. With _pageCount {2, 3}, file 0 gets pages 1–2 and file 1 gets pages
            // 3–5. When _pageCount is null, each file takes document.PageCount pages.
            for (int j = 0; j < sFname.Length; j++)
            {
                int inum = 0;

                if (_pageCount == null)
                {
                    inum = document.PageCount;
                    // Resetting the counter makes each file start again at the first page.
                    iPagenum = 0;
                }
                else
                {
                    inum = _pageCount[j];
                }

                if (aryList != null)
                {
                    // Cleared per file so each PDF holds only its own PNGs.
                    aryList.Clear();
                }
                for (int i = 0; i < inum; i++)
                {
                    string sPngFname = Filename;
                    document.CurrentPageIndex = iPagenum++;
                    DrawPage();

                    // The bitmap takes the canvas size truncated to whole pixels at 96 DPI, so one
                    // device-independent unit becomes one pixel.
                    RenderTargetBitmap renderTargetBitmap =
                    new RenderTargetBitmap((int)pageCanvas.Width, (int)pageCanvas.Height, 96, 96, PixelFormats.Pbgra32);


                    // Measure and Arrange force layout of the elements DrawPage just added before
                    // the frame is rendered.
                    pageCanvas.Measure(new System.Windows.Size((int)pageCanvas.Width, (int)pageCanvas.Height));
                    pageCanvas.Arrange(new Rect(new System.Windows.Size((int)pageCanvas.Width, (int)pageCanvas.Height)));
                    renderTargetBitmap.Render(pageCanvasFrame);
                    PngBitmapEncoder pngImage = new PngBitmapEncoder();
                    pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                    renderTargetBitmap.Freeze();


                    if (_comp_name != null && _comp_name[j] != string.Empty)
                    {
                        if (document.PageCount > 1)
                        {
                            sPngFname = sPngFname + "_" + _comp_name[j] + "_" + (i + 1);
                        }
                        else
                        {
                            sPngFname = sPngFname + "_" + _comp_name[j];
                        }
                    }
                    else
                    {
                        sPngFname = sPngFname + "_" + (j + 1) + "_" + (i + 1);
                    }

                    sPngFname = sPngFname + ".png";
                    aryList.Add(sPngFname);

                    // CreateNew throws IOException if a file of that name already exists.
                    using (FileStream fileStream = new FileStream(sPngFname, FileMode.CreateNew, FileAccess.Write))
                    {
                        pngImage.Save(fileStream);
                    }

                    GC.SuppressFinalize(pngImage);
                }

                PdfSharp.Pdf.PdfDocument outputDocument = new PdfSharp.Pdf.PdfDocument();

                int iCount = aryList.Count;
                for (int i = 0; i < iCount; i++)
                {
                    System.Drawing.Image orgImg = System.Drawing.Image.FromFile(aryList[i].ToString());
                    System.Drawing.Bitmap pageBitmap = new System.Drawing.Bitmap(orgImg.Width, orgImg.Height);
                    System.Drawing.Graphics bitmapGraphics = System.Drawing.Graphics.FromImage(pageBitmap);
                    // The image is copied into a same-size bitmap at offset (10, 10), so content
                    // shifts 10 pixels right and down and the last 10 pixels on the right and
                    // bottom are cut off.
                    bitmapGraphics.DrawImage(orgImg, new System.Drawing.Rectangle(10, 10, orgImg.Width, orgImg.Height), new System.Drawing.Rectangle(0, 0, orgImg.Width, orgImg.Height), System.Drawing.GraphicsUnit.Pixel);
                    PdfSharp.Pdf.PdfPage page = new PdfSharp.Pdf.PdfPage();
                    // Page size equals the image size in pixels, which PDFsharp takes as points.
                    page.Width = orgImg.Width;
                    page.Height = orgImg.Height;
                    outputDocument.AddPage(page);

                    PdfSharp.Drawing.XImage img = PdfSharp.Drawing.XImage.FromGdiPlusImage(pageBitmap);
                    PdfSharp.Drawing.XGraphics graph = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                    graph.DrawImage(img, 0, 0);
                }

                // Each PDF is written to its path in sFname and closed before the next file
                // starts.
                outputDocument.Save(sFname[j]);
                outputDocument.Close();


            }
            // The returned paths name the PDFs; the PNG files stay in the folder.
            return sFname;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false.
            DialogResult = false;
        }

        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            // Each click scales by 1.1, so two clicks give 1.21; minus divides by the same step,
            // so plus then minus returns to the previous scale.
            double dZoomStep = 1.1;
            st.ScaleX *= dZoomStep;
            st.ScaleY *= dZoomStep;
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            double dZoomStep = 1.1;
            st.ScaleX /= dZoomStep;
            st.ScaleY /= dZoomStep;
        }

        private void btnBase_Click(object sender, RoutedEventArgs e)
        {
            StBaseSet();
        }

        /// <summary>
        /// Resets the preview zoom to 1:1; used by the base button and before printing.
        /// </summary>
        private void StBaseSet()
        {
            st.ScaleX = 1;
            st.ScaleY = 1;
        }

        private void chkMagnifying_Click(object sender, RoutedEventArgs e)
        {
            if (chkMagnifying.IsChecked == true)
            {
                kitMagnifier.Visibility = Visibility.Visible;
            }
            else
            {
                kitMagnifier.Visibility = Visibility.Collapsed;
            }
        }

        private void chkPrintPageSetting_Click(object sender, RoutedEventArgs e)
        {
            if (chkPrintPageSetting.IsChecked == true)
            {
                // The range boxes are editable only while the page-setting box is ticked, matching
                // Print, which reads them only then.
                txtSPage.IsEnabled = true;
                txtEPage.IsEnabled = true;
            }
            else
            {
                txtSPage.IsEnabled = false;
                txtEPage.IsEnabled = false;
            }
        }

        private void txtSPage_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text is allowed so the box can be cleared while typing; Print treats an empty
            // start as page 1.
            if (txtSPage.Text.Equals(string.Empty))
            {
                return;
            }

            // Non-numeric text makes int.Parse throw; a number above the page count shows a
            // message and is clamped, and reassigning Text re-runs this handler, so with 5 pages
            // typing 8 leaves 5.
            if (int.Parse(txtSPage.Text) > document.PageCount)
            {
                MessageBox.Show("총 페이지 수 보다 큰 수 입니다.\n\n마지막 페이지 번호 : " + document.PageCount);
                txtSPage.Text = document.PageCount.ToString();
            }

            if (txtSPage.Text.Equals("0"))
            {
                txtSPage.Text = "1";
            }

            // The end page follows the start: an empty end copies it and a smaller end is raised,
            // so start 4 with end 2 gives end 4; the end box's handler then finds them equal and
            // changes nothing.
            if (txtEPage.Text.Equals(string.Empty))
            {
                txtEPage.Text = txtSPage.Text;
            }
            else
            {
                if (int.Parse(txtSPage.Text) > int.Parse(txtEPage.Text))
                {
                    txtEPage.Text = txtSPage.Text;
                }
            }
        }

        private void txtEPage_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtEPage.Text.Equals(string.Empty))
            {
                return;
            }

            // "0" becomes "1", re-running this handler with the new text.
            if (txtEPage.Text.Equals("0"))
            {
                txtEPage.Text = "1";
            }

            // A larger start is lowered to the end, so start 4 with end 2 gives start 2.
            if (txtSPage.Text.Equals(string.Empty) == false)
            {
                if (int.Parse(txtSPage.Text) > int.Parse(txtEPage.Text))
                {
                    txtSPage.Text = txtEPage.Text;
                }
            }
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1; assigning the text redraws through the spinner handler.
            int iPage = GMod.ConvertToInt(pageSpinner.Text) - 1;
            if (iPage < 1)
            {
                return;
            }

            pageSpinner.Text = iPage.ToString();
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Stops at m_PageCount; assigning the text redraws through the spinner handler.
            int iPage = GMod.ConvertToInt(pageSpinner.Text) + 1;
            if (iPage > m_PageCount)
            {
                return;
            }

            pageSpinner.Text = iPage.ToString();
        }
    }
}
