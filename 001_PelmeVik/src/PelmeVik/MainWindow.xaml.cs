/*
 * Builds a 256 by 192 grey picture and an iron-like palette when the window loads, then hands them
 * to every control: the colour and grey brushes go to the picture, the transition control and the
 * report, and the raw bytes and palette go to the 3D view. Six sample analysers go to both the
 * measuring layer and the caption layer from one list, so caption i belongs to analyser i. The
 * event handlers wired in the constructor keep the status line and the captions in step
 * afterwards. MakePicture must run before anything reads _grey, _palette or the brushes, which is
 * why Window_Loaded calls it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GuideWpfReportLibrary;
using Microsoft.Win32;
using PelmeVik.MeasureControlLib;
using PelmeVik.PicTransitionLib;

namespace PelmeVik
{
    /// <summary>
    /// Sets every control going on one grey-level picture that the window makes itself.
    /// </summary>
    public partial class MainWindow : Window
    {
        const int PicWidth = 256;
        const int PicHeight = 192;

        /// <summary>
        /// One byte per pixel, row-major: row r, column c sits at r * PicWidth + c. The same array
        /// is handed to both bitmaps and to the 3D view.
        /// </summary>
        byte[] _grey = new byte[PicWidth * PicHeight];
        /// <summary>256 entries of blue, green, red and an unused byte.</summary>
        byte[] _palette = new byte[256 * 4];
        /// <summary>
        /// Both brushes stay null until MakePicture runs in Window_Loaded.
        /// </summary>
        ImageBrush _colourPicture;
        ImageBrush _greyPicture;

        public MainWindow()
        {
            InitializeComponent();
            View3D.CurrPosChanged += (sender, e) => Status.Text = FindResource("MainWindow_Pixel") + View3D.CurrPoint.ToString();
            Transition.OnTransitionEnded += (sender, e) => Status.Text = FindResource("MainWindow_TransitionEnded") + Transition.Transition.ToString();
            // Each caption follows its analyser after a drag, a resize or a vertex added or deleted.
            Measuring.OnAnalyserPositionChanged += (sender, index) => Remark.SetStaticLabelPos(index, Measuring.GetAnalyserVertex(index));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MakePicture();
            Picture.Source = _colourPicture.ImageSource;

            // The analysers that fill the whole picture take MeasureControl's laid-out size.
            List<AnalyserFormat> analysers = new List<AnalyserFormat>
            {
                Analyser(AnalyserType.Spot, "点", 40, 40),
                Analyser(AnalyserType.Rect, "矩形", 70, 20, 130, 70),
                Analyser(AnalyserType.Circle, "圆", 150, 20, 230, 80),
                Analyser(AnalyserType.Line, "折线", 20, 120, 80, 170, 120, 130),
                Analyser(AnalyserType.Polygon, "多边形", 140, 110, 220, 110, 200, 170, 150, 160),
                Analyser(AnalyserType.DeltaTwo, "温差", 20, 90, 100, 100),
            };
            // Both layers take the same list in the same order, which is what lets the position
            // and removal handlers address a caption by its analyser's index.
            Measuring.AddAnalysers(analysers);
            Remark.AddStaticLabels(analysers);
            // The hottest pixel gets a mark.
            int hottest = Array.IndexOf(_grey, _grey.Max());
            // IndexOf gives the first pixel holding the maximum; index 300, for example, gives x =
            // 300 % 256 = 44 and y = 300 / 256 = 1.
            Remark.AddMark(hottest % PicWidth, hottest / PicWidth, Colors.Cyan, 0);

            View3D.SetParam(PicWidth, PicHeight, _grey, _palette);
            Transition.PicTransition(new StreamPicture(_colourPicture));

            // The report is loaded here, and FillReport runs only after the dispatcher goes idle.
            Report.LoadReport();
            // The new report parts clear themselves when they load, so they are filled after that.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(FillReport));
        }

        void FillReport()
        {
            Report.SetParam(new Dictionary<string, List<KeyValuePair<string, string>>>
            {
                { "图像", new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("宽度", PicWidth.ToString()),
                        new KeyValuePair<string, string>("高度", PicHeight.ToString()),
                    } },
                { "分析器", new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("数量", Measuring.GetAnalysersCount().ToString()),
                    } },
            });
            Report.SetIRandVLImage(_colourPicture, _greyPicture);
        }

        /// <summary>
        /// Reads the numbers as x, y pairs; (20, 120, 80, 170, 120, 130) becomes three points. An
        /// odd trailing number is dropped by the loop test, and no numbers give an empty list.
        /// </summary>
        static AnalyserFormat Analyser(AnalyserType type, string description, params double[] xy)
        {
            List<Point> points = new List<Point>();
            for (int i = 0; i + 1 < xy.Length; i += 2)
                points.Add(new Point(xy[i], xy[i + 1]));
            return new AnalyserFormat { type = type, points = points, description = description };
        }

        /// <summary>
        /// A warm spot on a wavy background, and an iron-like palette from black through red to
        /// yellow and white.
        /// </summary>
        void MakePicture()
        {
            for (int r = 0; r < PicHeight; r++)
            {
                for (int c = 0; c < PicWidth; c++)
                {
                    double dx = c - PicWidth * 0.6, dy = r - PicHeight * 0.4;
                    // Background of 60 ± 30 waves plus a bump of up to 160 centred at (153.6,
                    // 76.8); the bump falls to about 37% of its height roughly 42 pixels away,
                    // since the exponent is distance² / 1800. The peak can pass 255, so the next
                    // line clamps it.
                    double value = 60 + 30 * Math.Sin(c / 12.0) * Math.Cos(r / 15.0) + 160 * Math.Exp(-(dx * dx + dy * dy) / 1800);
                    _grey[r * PicWidth + c] = (byte)Math.Max(0, Math.Min(255, value));
                }
            }

            List<Color> colours = new List<Color>();
            for (int i = 0; i < 256; i++)
            {
                // Red rises 2 per step and saturates at i = 128, green starts there, and blue
                // starts at i = 192; i = 160 gives (255, 64, 0) and i = 255 gives (255, 254, 252).
                Color colour = Color.FromRgb((byte)Math.Min(255, i * 2), (byte)Math.Max(0, i * 2 - 256), (byte)Math.Max(0, Math.Min(255, i * 4 - 768)));
                colours.Add(colour);
                // Blue, green, red order with the fourth byte left at zero, matching the layout
                // that the 3D view's palette expects.
                _palette[i * 4] = colour.B;
                _palette[i * 4 + 1] = colour.G;
                _palette[i * 4 + 2] = colour.R;
            }

            // Indexed8 uses each grey byte as an index into the palette; the stride is PicWidth
            // because each pixel is one byte.
            _colourPicture = new ImageBrush(BitmapSource.Create(PicWidth, PicHeight, 96, 96, PixelFormats.Indexed8, new BitmapPalette(colours), _grey, PicWidth));
            _greyPicture = new ImageBrush(BitmapSource.Create(PicWidth, PicHeight, 96, 96, PixelFormats.Gray8, null, _grey, PicWidth));
        }

        private void AddText_Click(object sender, RoutedEventArgs e)
        {
            Report.AddText();
        }

        private void AddArrow_Click(object sender, RoutedEventArgs e)
        {
            Report.AddArrow();
        }

        private void AddList_Click(object sender, RoutedEventArgs e)
        {
            Report.AddList();
        }

        private void DeleteElement_Click(object sender, RoutedEventArgs e)
        {
            Report.DeleteCurrElement();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must name an ExportType member exactly, or Enum.Parse throws
            // ArgumentException.
            ReportControl.ExportType type = (ReportControl.ExportType)Enum.Parse(typeof(ReportControl.ExportType), (string)((Button)sender).Tag);
            SaveFileDialog dialog = new SaveFileDialog { FileName = "report", Filter = type + "|*.*" };
            // ShowDialog returns a nullable bool, so only an explicit confirmation exports.
            if (dialog.ShowDialog(this) == true)
                ReportControl.ExportReport(dialog.FileName, Reports, type);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            ReportControl.PrintReport(Reports);
        }

        private void RemoveAnalyser_Click(object sender, RoutedEventArgs e)
        {
            // The index is read before removal, and the caption is removed only when Measuring
            // reports success, so both lists keep the same indices.
            int index = Measuring.GetSelectedAnalyserIndex();
            if (Measuring.RemoveCurrentAnalyser())
                Remark.RemoveStaticLabel(index);
        }

        /// <summary>Shows the picture again, in colour or grey in turn, through the next transition.</summary>
        private void NextTransition_Click(object sender, RoutedEventArgs e)
        {
            int count = Enum.GetValues(typeof(PicTransitionControl.TransitionTpye)).Length;
            // The modulo wraps past the last value, for example 4 + 1 with five members gives 0;
            // this walks every member only while they are numbered from 0 without gaps.
            Transition.Transition = (PicTransitionControl.TransitionTpye)(((int)Transition.Transition + 1) % count);
            // Even transition values show the colour brush and odd ones the grey brush.
            Transition.PicTransition(new StreamPicture((int)Transition.Transition % 2 == 0 ? _colourPicture : _greyPicture));
        }
    }
}
