/*
 * Shows groups of key/value rows as a two-column table that can be edited, and lets the user drag
 * and resize it by its corners. The first group uses the Title, DataPanel and VerticalSplit
 * elements from the markup. Each later group is built in LoadData as four extra Layout children: a
 * title TextBlock, a horizontal line, a vertical split and a row Grid. Every row is three children
 * in order: key TextBox, value TextBox, then a 1-pixel divider, so code finds a row by dividing a
 * child index by 3. _ItemsParent and _ItemsChild hold the same data by group index, and GetData
 * reads only them, so each visual edit is written back to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace GuideWpfReportLibrary
{
    public partial class ReportList : UserControl,baseControl
    {
        #region Private Type

        /// <summary>
        /// One stored row. It is a struct, so a list element read through the indexer is a copy and
        /// must be assigned back after it is changed.
        /// </summary>
        private struct DataFormat
        {
            public string key;
            public string value;
        }

        /// <summary>
        /// Which part of the control a drag acts on. It is set by Layout_MouseLeftButtonDown and
        /// read by MovePosition; None, the starting value, makes MovePosition do nothing.
        /// </summary>
        private enum MoveType
        {
            None,
            WholeMove,
            Left_Top,
            Left_Bottom,
            Right_Top,
            Right_Bottom
        }

        #endregion

        #region Private Constants

        /// <summary>
        /// Smallest width and height, in pixels, that a corner drag in MovePosition will leave.
        /// </summary>
        private const int LeastWidth = 2;
        /// <summary>
        /// Height of one key/value row; row i sits at a top margin of RowHeight * i inside its
        /// panel.
        /// </summary>
        public const int RowHeight = 22;

        #endregion

        #region Private Fields

        /// <summary>
        /// Backing field for Editable; changing it through the property also shows or hides
        /// OperationPanel.
        /// </summary>
        private bool _Editable = false;
        private MoveType _CurrMoveType = MoveType.None;
        /// <summary>
        /// Group titles by group index; entry 0 is the group shown in Title and DataPanel.
        /// </summary>
        private List<string> _ItemsParent = new List<string>();
        /// <summary>
        /// Stored rows for each group, at the same index as its title in _ItemsParent;
        /// AddEmptyItem, Delete and the LostFocus handlers only ever touch group 0.
        /// </summary>
        private List<List<DataFormat>> _ItemsChild = new List<List<DataFormat>>();

        #endregion

        public ReportList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If no rows are stored, whatever DataPanel holds is removed and Delete is hidden, so no
        /// row shows without a stored entry.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows that were loaded or added before, or before a reload, are kept.
            if (_ItemsChild.Count == 0)
            {
                DataPanel.Children.Clear();
                Delete.Visibility = Visibility.Hidden;
            }
            Add.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Splits the control's width, minus the vertical split, evenly between the key and value
        /// columns of every row panel.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: ActualWidth 301 with a 1-wide split gives each column (301 - 1) / 2 = 150.
            double WidthTmp = (ActualWidth - VerticalSplit.ActualWidth) / 2;
            for (int i = 0; i < Layout.Children.Count; i++)
            {
                // Only Grids whose child count is a multiple of 3 are treated as row panels; a
                // Grid with no children passes but its inner loop does nothing.
                if (Layout.Children[i] is Grid && ((Grid)Layout.Children[i]).Children.Count % 3 == 0)
                {
                    // Steps by 3 so that j is each row's key box and j+1 its value box; the
                    // divider at j+2 keeps its width.
                    for (int j = 0; j < ((Grid)Layout.Children[i]).Children.Count; j += 3)
                    {
                        ((FrameworkElement)((Grid)Layout.Children[i]).Children[j]).Width = WidthTmp;
                        ((FrameworkElement)((Grid)Layout.Children[i]).Children[j+1]).Width = WidthTmp;
                    }
                }
            }
        }
 
        #region Edit

        /// <summary>
        /// Builds a fresh dictionary, keyed by group title, of each group's stored key/value pairs,
        /// in group order.
        /// </summary>
        public Dictionary<string, List<KeyValuePair<string, string>>> GetData()
        {
            // With no groups at all the result is null, not an empty dictionary.
            if (_ItemsParent.Count > 0)
            {
                Dictionary<string, List<KeyValuePair<string, string>>> Data = new Dictionary<string, List<KeyValuePair<string, string>>>();
                for (int i = 0; i < _ItemsParent.Count; i++)
                {
                    List<KeyValuePair<string, string>> Tmp = new List<KeyValuePair<string, string>>();
                    for (int j = 0; j < _ItemsChild[i].Count; j++)
                    {
                        Tmp.Add(new KeyValuePair<string, string>(_ItemsChild[i][j].key, _ItemsChild[i][j].value));
                    }

                    // Group titles must differ, because Dictionary.Add throws ArgumentException
                    // when a key repeats.
                    Data.Add(_ItemsParent[i], Tmp);
                }

                return Data;
            }

            return null;
        }

        /// <summary>
        /// 清除所有对象
        /// </summary>
        public void ClearData()
        {
            // Both lists are cleared together so that group indexes stay paired.
            _ItemsParent.Clear();
            _ItemsChild.Clear();
            // Puts the title back on its resource text; a later Title.Text assignment replaces
            // this reference.
            Title.SetResourceReference(TextBlock.TextProperty, "GuideWpfReportLibrary_ReportList_Title_Text");

            // Every Layout child after DataPanel belongs to a group added by LoadData, so removing
            // them drops all extra groups at once.
            int StartIndex = Layout.Children.IndexOf(DataPanel);
            if (Layout.Children.Count > StartIndex + 1)
            {
                Layout.Children.RemoveRange(StartIndex + 1, Layout.Children.Count - StartIndex - 1);
            }

            DataPanel.Children.Clear();
            // With no rows left, the split and the panel are empty and there is nothing to delete.
            VerticalSplit.Height = 0;
            DataPanel.Height = 0;
            Delete.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Replaces one visible text and its stored value, and returns true only if that target
        /// exists. paramIndex picks the group (0 for the DataPanel group). menuIndex 0 picks the
        /// group title, and menuIndex n &gt;= 1 picks the value box of row n-1, which is child
        /// (n-1)*3+1. Keys are never changed here. Example: paramIndex 0, menuIndex 2 needs at
        /// least 6 DataPanel children and writes child 4.
        /// </summary>
        public bool UpdateData(int paramIndex, int menuIndex, string data)
        {
            bool IsOld = false;
            // 0:标题栏 1-n:数据栏
            if (paramIndex == 0)
            {
                // 0:个父项 1+:子项
                if (menuIndex == 0)
                {
                    Title.Text = data;
                    // _ItemsParent may still be empty here, for example after ClearData, so only
                    // the visible title changes then.
                    if (_ItemsParent.Count > 0)
                        _ItemsParent[0] = data;
                    IsOld = true;
                }
                else if (DataPanel.Children.Count >= menuIndex * 3)
                {
                    ((TextBox)DataPanel.Children[(menuIndex - 1) * 3 + 1]).Text = data;
                    // Row index is menuIndex - 1 because menuIndex 0 names the title.
                    SetStoredValue(0, menuIndex - 1, data);
                    IsOld = true;
                }
            }
            else if (Layout.Children.Count - 9 >= paramIndex * 4)
            {
                // The code expects the title of added group p at Layout child 9 + (p-1)*4 and its
                // row Grid three children later, and requires that many children. Example:
                // paramIndex 2 needs Layout.Children.Count - 9 >= 8, so its title is child 13 and
                // its Grid is child 16.
                if (menuIndex == 0)
                {
                    ((TextBlock)Layout.Children[9 + (paramIndex - 1) * 4]).Text = data;
                    _ItemsParent[paramIndex] = data;
                    IsOld = true;
                }
                else if (((Grid)Layout.Children[9 + (paramIndex - 1) * 4 + 3]).Children.Count >= menuIndex * 3)
                {
                    ((TextBox)((Grid)Layout.Children[9 + (paramIndex - 1) * 4 + 3]).Children[(menuIndex - 1) * 3 + 1]).Text = data;
                    // Keeps the stored value that GetData returns in step with the box in the
                    // added group's Grid.
                    SetStoredValue(paramIndex, menuIndex - 1, data);
                    IsOld = true;
                }
            }

            return IsOld;
        }

        /// <summary>
        /// Keeps the stored row, which GetData reads, in step with the value shown.
        /// </summary>
        private void SetStoredValue(int group, int row, string data)
        {
            DataFormat Tmp = _ItemsChild[group][row];
            Tmp.value = data;
            _ItemsChild[group][row] = Tmp;
        }

        /// <summary>
        /// Replaces all content with the given groups. The first key enumerated fills Title and
        /// DataPanel; each later key gets new elements appended to Layout, placed by a running Top
        /// offset. Every TextBox starts non-focusable, so nothing can be typed until Selected turns
        /// focus on.
        /// </summary>
        public void LoadData(Dictionary<string, List<KeyValuePair<string, string>>> data)
        {
            // Leaving edit mode hides OperationPanel while the content is rebuilt.
            if (Editable)
            {
                Editable = false;
            }
            // Clearing first removes the extra groups and stored rows of an earlier load, so the
            // indexes used below begin at 0.
            ClearData();

            // 进入数据展示编辑模式
            // I.计算高度，创建父容器
            // II.创建子项
            Int32 Count = 0;
            // Running distance from the top of Layout. An extra group's title, line and Grid are
            // placed at Top, and Top then grows by their heights.
            double Top = 0;
            // Count is the index of the group being built, so _ItemsChild[Count] is the list just
            // added.
            foreach (var par in data.Keys)
            {
                _ItemsParent.Add(par);
                _ItemsChild.Add(new List<DataFormat>());

                // 表格模式无线调整设置
                if (Count != 0)
                {
                    // 数据
                    List<KeyValuePair<string, string>> ChildData = data[par];
                    // 数据标题栏
                    TextBlock TextTmp = new TextBlock();
                    // The new title copies the size, font, margins and colour of the first group's
                    // Title so that all groups look alike.
                    TextTmp.Height = Title.Height;
                    TextTmp.Text = par;
                    TextTmp.HorizontalAlignment = HorizontalAlignment.Stretch;
                    TextTmp.VerticalAlignment = Title.VerticalAlignment;
                    TextTmp.FontSize = Title.FontSize;
                    TextTmp.Margin = new Thickness(Title.Margin.Left, Top, Title.Margin.Right, 0);
                    TextTmp.Foreground = Title.Foreground;
                    Layout.Children.Add(TextTmp);
                    // Example: a Title height of 20 moves Top down by 20, so the line below starts
                    // where the title ends.
                    Top += TextTmp.Height;

                    // 横向分界线
                    Rectangle LineTmp = new Rectangle();
                    LineTmp.Height = HorizentalSplit.Height;
                    LineTmp.Margin = new Thickness(0, Top, 0, 0);
                    LineTmp.Stroke = HorizentalSplit.Stroke;
                    LineTmp.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    Layout.Children.Add(LineTmp);
                    Top += HorizentalSplit.Height;

                    // 纵向分界线
                    Rectangle SplitTmp = new Rectangle();
                    SplitTmp.Width = VerticalSplit.Width;
                    // The vertical split and the Grid are both as tall as the group's rows, for
                    // example 3 rows give 66.
                    SplitTmp.Height = RowHeight * ChildData.Count;
                    SplitTmp.Margin = new Thickness(0, Top, 0, 0);
                    SplitTmp.Stroke = VerticalSplit.Stroke;
                    SplitTmp.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    SplitTmp.HorizontalAlignment = VerticalSplit.HorizontalAlignment;
                    Layout.Children.Add(SplitTmp);

                    // 数据栏
                    Grid GridTmp = new Grid();
                    GridTmp.Height = RowHeight * ChildData.Count;
                    GridTmp.Margin = new Thickness(0, Top, 0, 0);
                    GridTmp.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    Layout.Children.Add(GridTmp);
                    // Only the Grid's height is added after the split, because the split sits
                    // beside the rows and not under them.
                    Top+=GridTmp.Height;

                    for (Int32 i = 0; i < ChildData.Count; i++)
                    {
                        // Each row is stored before its boxes are made, so row i in the Grid
                        // matches _ItemsChild[Count][i].
                        _ItemsChild[Count].Add(new DataFormat() { key = ChildData[i].Key, value = ChildData[i].Value });
                        // Key
                        TextBox TextTmp1 = new TextBox();
                        TextTmp1.Foreground = new SolidColorBrush(Colors.Black);
                        TextTmp1.Text = ChildData[i].Key;
                        TextTmp1.Background = null;
                        TextTmp1.BorderBrush = null;
                        TextTmp1.VerticalAlignment = VerticalAlignment.Top;
                        TextTmp1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        // Width uses DataPanel's current ActualWidth, which can be 0 before
                        // layout; UserControl_SizeChanged sets the widths again when the control
                        // is resized.
                        TextTmp1.Width = (DataPanel.ActualWidth - VerticalSplit.ActualWidth) / 2;
                        TextTmp1.Height = RowHeight;
                        // Rows stack by margin inside one Grid: row 0 at 0, row 1 at 22, row 2 at
                        // 44.
                        TextTmp1.Margin = new Thickness(0, RowHeight * i, 0, 0);
                        TextTmp1.FontStyle = FontStyles.Normal;
                        TextTmp1.GotFocus += tb_GotFocus;
                        TextTmp1.LostFocus += tbKey_LostFocus;
                        // Starts non-focusable; the Selected setter turns focus on only for boxes
                        // in DataPanel.
                        TextTmp1.Focusable = false;
                        TextTmp1.VerticalContentAlignment = VerticalAlignment.Center;
                        GridTmp.Children.Add(TextTmp1);

                        // Value
                        TextTmp1 = new TextBox();
                        TextTmp1.Foreground = new SolidColorBrush(Colors.Black);
                        TextTmp1.Text = ChildData[i].Value;
                        TextTmp1.Background = null;
                        TextTmp1.BorderBrush = null;
                        TextTmp1.VerticalAlignment = VerticalAlignment.Top;
                        TextTmp1.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        TextTmp1.Width = (DataPanel.ActualWidth - VerticalSplit.ActualWidth) / 2;
                        TextTmp1.Height = RowHeight;
                        TextTmp1.Margin = new Thickness(0, RowHeight * i, 0, 0);
                        TextTmp1.FontStyle = FontStyles.Normal;
                        TextTmp1.GotFocus += tb_GotFocus;
                        TextTmp1.LostFocus += tbValue_LostFocus;
                        TextTmp1.Focusable = false;
                        GridTmp.Children.Add(TextTmp1);

                        // 分界线
                        Rectangle RectTmp = new Rectangle();
                        RectTmp.Stroke = new SolidColorBrush((Color)Resources["LineColor"]);
                        RectTmp.VerticalAlignment = VerticalAlignment.Top;
                        RectTmp.Height = 1;
                        // The 1-pixel divider is drawn on the last pixel line of its 22-high row:
                        // row 0 at 21, row 2 at 21 + 44 = 65.
                        RectTmp.Margin = new Thickness(0, 21 + RowHeight * i, 0, 0);
                        GridTmp.Children.Add(RectTmp);
                    }
                }
                else
                {
                    // The first group reuses the markup elements instead of creating new ones.
                    List<KeyValuePair<string, string>> ChildData = data[par];
                    Title.Text = par;
                    Title.Foreground = new SolidColorBrush((Color)Resources["TitleFontColor"]);
                    VerticalSplit.Height = RowHeight * ChildData.Count;
                    // Top skips the title and line of the first group; the loop below adds one
                    // RowHeight for each row.
                    Top += (Title.Height + HorizentalSplit.Height);
                    // Drops the rows already in DataPanel before the loaded rows are added.
                    DataPanel.Children.Clear();
                    DataPanel.Height = ChildData.Count * RowHeight;

                    for (Int32 i = 0; i < ChildData.Count; i++)
                    {
                        _ItemsChild[Count].Add(new DataFormat() { key = ChildData[i].Key, value = ChildData[i].Value });
                        // Key
                        TextBox TextTmp1 = new TextBox();
                        TextTmp1.Foreground = new SolidColorBrush(Colors.Black);
                        TextTmp1.Text = ChildData[i].Key;
                        TextTmp1.Background = null;
                        TextTmp1.BorderBrush = null;
                        TextTmp1.VerticalAlignment = VerticalAlignment.Top;
                        TextTmp1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        TextTmp1.Width = (DataPanel.ActualWidth - VerticalSplit.ActualWidth) / 2;
                        TextTmp1.Height = RowHeight;
                        TextTmp1.Margin = new Thickness(0, RowHeight * i, 0, 0);
                        TextTmp1.FontStyle = FontStyles.Normal;
                        TextTmp1.GotFocus += tb_GotFocus;
                        TextTmp1.LostFocus += tbKey_LostFocus;
                        TextTmp1.Focusable = false;
                        DataPanel.Children.Add(TextTmp1);

                        // Value
                        TextTmp1 = new TextBox();
                        TextTmp1.Foreground = new SolidColorBrush(Colors.Black);
                        TextTmp1.Text = ChildData[i].Value;
                        TextTmp1.Background = null;
                        TextTmp1.BorderBrush = null;
                        TextTmp1.VerticalAlignment = VerticalAlignment.Top;
                        TextTmp1.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        TextTmp1.Width = (DataPanel.ActualWidth - VerticalSplit.ActualWidth) / 2;
                        TextTmp1.Height = RowHeight;
                        TextTmp1.Margin = new Thickness(0, RowHeight * i, 0, 0);
                        TextTmp1.FontStyle = FontStyles.Normal;
                        TextTmp1.GotFocus += tb_GotFocus;
                        TextTmp1.LostFocus += tbValue_LostFocus;
                        TextTmp1.Focusable = false;
                        DataPanel.Children.Add(TextTmp1);

                        // 分界线
                        Rectangle RectTmp = new Rectangle();
                        RectTmp.Stroke = new SolidColorBrush((Color)Resources["LineColor"]);
                        RectTmp.VerticalAlignment = VerticalAlignment.Top;
                        RectTmp.Height = 1;
                        RectTmp.Margin = new Thickness(0, 21 + RowHeight * i, 0, 0);
                        DataPanel.Children.Add(RectTmp);

                        // After this group Top points just below its last row, where the next
                        // group's title is placed.
                        Top += RowHeight;
                    }
                }

                // Moves on to the next group index, which also makes the next key take the
                // added-group branch.
                Count++;
            }
        }

        /// <summary>
        /// 添加标题对象（默认值）
        /// 添加当前子对象（默认值）
        /// </summary>
        private void Add_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each click appends one placeholder row to the first group.
            AddEmptyItem();
        }

        /// <summary>
        /// 添加标题对象（默认值）
        /// 添加当前子对象（默认值）
        /// </summary>
        public void AddEmptyItem()
        {
            // 添加主项
            if (_ItemsParent.Count == 0)
            {
                // The first title is read from the third merged resource dictionary of the
                // application, and an empty row list is paired with it.
                _ItemsParent.Add(Application.Current.Resources.MergedDictionaries[2]["GuideWpfReportLibrary_ReportList_Title_Text"].ToString());
                _ItemsChild.Add(new List<DataFormat>());
            }

            // 添加子项
            VerticalSplit.Height += RowHeight;

            // Key placeholder: its resource text is shown in italics and the stored key stays "",
            // until focus clears it.
            TextBox TextTmp1 = new TextBox();
            TextTmp1.Foreground = new SolidColorBrush((Color)Resources["ContentFontColor"]);
            TextTmp1.SetResourceReference(TextBox.TextProperty, "GuideWpfReportLibrary_ReportList_Key_Text");
            // Keeps the placeholder text the box first showed in Tag.
            TextTmp1.Tag = TextTmp1.Text;
            TextTmp1.Background = null;
            TextTmp1.BorderBrush = null;
            TextTmp1.VerticalAlignment = VerticalAlignment.Top;
            TextTmp1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            TextTmp1.Width = (DataPanel.ActualWidth - VerticalSplit.ActualWidth) / 2;
            TextTmp1.Height = RowHeight;
            // The stored row count is read before the row is added, so it is the new row's index:
            // with 2 rows stored, the boxes go at 44.
            TextTmp1.Margin = new Thickness(0, RowHeight * _ItemsChild[0].Count, 0, 0);
            // Italic is the sign of a placeholder that tb_GotFocus and the LostFocus handlers
            // check; it is not only a style.
            TextTmp1.FontStyle = FontStyles.Italic;
            TextTmp1.GotFocus += tb_GotFocus;
            TextTmp1.LostFocus += tbKey_LostFocus;
            DataPanel.Children.Add(TextTmp1);

            TextTmp1 = new TextBox();
            TextTmp1.Foreground = new SolidColorBrush((Color)Resources["ContentFontColor"]);
            TextTmp1.SetResourceReference(TextBox.TextProperty, "GuideWpfReportLibrary_ReportList_Value_Text");
            TextTmp1.Tag = TextTmp1.Text;
            TextTmp1.Background = null;
            TextTmp1.BorderBrush = null;
            TextTmp1.VerticalAlignment = VerticalAlignment.Top;
            TextTmp1.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            TextTmp1.Width = (DataPanel.ActualWidth - VerticalSplit.ActualWidth) / 2;
            TextTmp1.Height = RowHeight;
            TextTmp1.Margin = new Thickness(0, RowHeight * _ItemsChild[0].Count, 0, 0);
            TextTmp1.FontStyle = FontStyles.Italic;
            TextTmp1.GotFocus += tb_GotFocus;
            TextTmp1.LostFocus += tbValue_LostFocus;
            DataPanel.Children.Add(TextTmp1);

            // 分界线
            Rectangle RectTmp = new Rectangle();
            RectTmp.Stroke = new SolidColorBrush((Color)Resources["LineColor"]);
            RectTmp.VerticalAlignment = VerticalAlignment.Top;
            RectTmp.Height = 1;
            // Example: with 2 rows stored, the divider goes at 21 + 44 = 65, the bottom pixel line
            // of the new row.
            RectTmp.Margin = new Thickness(0, 21 + RowHeight * _ItemsChild[0].Count, 0, 0);
            DataPanel.Children.Add(RectTmp);

            // The stored row starts empty, so an untouched placeholder comes out of GetData as
            // empty strings.
            _ItemsChild[0].Add(new DataFormat() { key = "", value = "" });
            // DataPanel only grows here; shrinking is done in the Delete handler.
            if (DataPanel.Height < _ItemsChild[0].Count * RowHeight)
            {
                DataPanel.Height = _ItemsChild[0].Count * RowHeight;
            }

            // A row now exists, so it can be deleted.
            Delete.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Removes the last row of the first group. It needs at least one row, which the Delete
        /// button being hidden at zero rows is there to ensure.
        /// </summary>
        private void Delete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // VerticalSplit shrinks by one row to stay as tall as the remaining rows.
            VerticalSplit.Height -= RowHeight;

            // The last three children are the key box, value box and divider of the last row.
            DataPanel.Children.RemoveRange(DataPanel.Children.Count - 3, 3);
            _ItemsChild[0].RemoveAt(_ItemsChild[0].Count - 1);
            // Example: 3 rows left gives DataPanel a height of 66.
            DataPanel.Height = _ItemsChild[0].Count * RowHeight;

            // With the last row gone there is nothing left to delete.
            if (_ItemsChild[0].Count == 0)
            {
                Delete.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 在格式化时需要进行Key存储记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbKey_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty key gets its placeholder back, italic and in the content colour.
            TextBox TextTmp = sender as TextBox;
            // 如果全部为空使用默认值：
            if (TextTmp.Text == string.Empty)
            {
                TextTmp.SetResourceReference(TextBox.TextProperty,"GuideWpfReportLibrary_ReportList_Key_Text");
                TextTmp.FontStyle = FontStyles.Italic;
                TextTmp.Foreground = new SolidColorBrush((Color)Resources["ContentFontColor"]);
            }

            // 获取当前行
            int Index = DataPanel.Children.IndexOf(TextTmp);
            // Finds the row from the box's position in DataPanel: the key box at child 3 is row 3
            // / 3 = 1.
            DataFormat Tmp = _ItemsChild[0][Index / 3];
            // A placeholder is stored as an empty key, so its display text never reaches GetData.
            if (TextTmp.FontStyle == FontStyles.Italic)
            {
                Tmp.key = "";
            }
            else
            {
                Tmp.key = TextTmp.Text;
            }
            // Written back because Tmp is a copy of the struct in the list.
            _ItemsChild[0][Index / 3] = Tmp;
        }

        /// <summary>
        /// 在格式化时需要进行Value存储记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbValue_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same steps as tbKey_LostFocus, but it restores the value placeholder and updates the
            // stored value.
            TextBox TextTmp = sender as TextBox;
            // 如果全部为空使用默认值：
            if (TextTmp.Text == string.Empty)
            {
                TextTmp.SetResourceReference(TextBox.TextProperty, "GuideWpfReportLibrary_ReportList_Value_Text");
                TextTmp.FontStyle = FontStyles.Italic;
                TextTmp.Foreground = new SolidColorBrush((Color)Resources["ContentFontColor"]);
            }

            // 获取当前行
            int Index = DataPanel.Children.IndexOf(TextTmp);
            // Value boxes sit at 3r+1, so integer division also gives row r: child 4 / 3 = 1.
            DataFormat Tmp = _ItemsChild[0][Index / 3];
            if (TextTmp.FontStyle == FontStyles.Italic)
            {
                Tmp.value = "";
            }
            else
            {
                Tmp.value = TextTmp.Text;
            }
            // Written back because Tmp is a copy of the struct in the list.
            _ItemsChild[0][Index / 3] = Tmp;
        }

        /// <summary>
        /// Clears a placeholder when its box gets focus, so the user types into an empty box in
        /// normal black text.
        /// </summary>
        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox TextTmp = sender as TextBox;
            if (TextTmp.FontStyle == FontStyles.Italic)
            {
                // Setting Text locally replaces the resource reference that showed the
                // placeholder.
                TextTmp.Text = string.Empty;
                TextTmp.FontStyle = FontStyles.Normal;
                TextTmp.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Turning this on shows OperationPanel and turning it off hides it; setting the same value
        /// again does nothing.
        /// </summary>
        public bool Editable
        {
            get
            {
                return _Editable;
            }
            set
            {
                if (_Editable != value)
                {
                    _Editable = value;

                    if (_Editable)
                    {
                        OperationPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        OperationPanel.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        #endregion

        #region Mouse
        /// <summary>
        /// Being selected is read from whether the Left_Top handle is visible, so the setter and
        /// getter share that one flag.
        /// </summary>
        public bool Selected
        {
            get
            {
                if (Left_Top.Visibility == Visibility.Visible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value)
                {
                    // Shows all four corner handles that Layout_MouseLeftButtonDown uses to pick a
                    // resize corner.
                    Left_Top.Visibility = System.Windows.Visibility.Visible;
                    Right_Top.Visibility = System.Windows.Visibility.Visible;
                    Left_Bottom.Visibility = System.Windows.Visibility.Visible;
                    Right_Bottom.Visibility = System.Windows.Visibility.Visible;
                    // Z-index 1 draws the selected control above siblings at 0 in the same panel.
                    this.SetValue(Panel.ZIndexProperty, 1);
                    ((Storyboard)this.Resources["OnMouseEnter1"]).Begin();
                    if (Editable)
                    {
                        // Only in edit mode, and only for the DataPanel group, are the boxes made
                        // focusable so they can be typed in.
                        for (int i = 0; i < DataPanel.Children.Count; i++)
                        {
                            if (DataPanel.Children[i] is TextBox)
                            {
                                ((TextBox)DataPanel.Children[i]).Focusable = true;
                            }
                        }
                    }
                }
                else
                {
                    // Deselecting hides the handles, puts the control back to Z-index 0 and, in
                    // edit mode, makes the boxes non-focusable again.
                    Left_Top.Visibility = System.Windows.Visibility.Hidden;
                    Right_Top.Visibility = System.Windows.Visibility.Hidden;
                    Left_Bottom.Visibility = System.Windows.Visibility.Hidden;
                    Right_Bottom.Visibility = System.Windows.Visibility.Hidden;
                    this.SetValue(Panel.ZIndexProperty, 0);
                    if (Editable)
                    {
                        for (int i = 0; i < DataPanel.Children.Count; i++)
                        {
                            if (DataPanel.Children[i] is TextBox)
                            {
                                ((TextBox)DataPanel.Children[i]).Focusable = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a drag step, given as offsets, to the position or size according to
        /// _CurrMoveType. The control is placed by its left and top margin only. Each axis is first
        /// clamped to the parent's area, 0 to ActualWidth - 1 or ActualHeight - 1, and for a corner
        /// drag also to the LeastWidth limits.
        /// </summary>
        public void MovePosition(Grid parent, double offsetX, double offsetY)
        {
            if (_CurrMoveType != MoveType.None)
            {
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    // Example: parent ActualWidth 500, left 400, Width 90 and offsetX 20 give 510
                    // > 499, so offsetX becomes 9 and the right edge ends at 499.
                    if (this.Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - Margin.Left - this.Width;
                    }
                    else if (this.Margin.Left + offsetX < 0)
                    {
                        offsetX = -Margin.Left;
                    }

                    if (this.Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - Margin.Top - this.Height;
                    }
                    else if (this.Margin.Top + offsetY < 0)
                    {
                        offsetY = -Margin.Top;
                    }

                    // Right and bottom margins are set to 0 because position comes only from left
                    // and top.
                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
                }
                else if (_CurrMoveType == MoveType.Left_Top)
                {
                    // Dragging the top-left corner moves the left and top edges, so the offset is
                    // added to the margin and taken from the size.
                    if (this.Margin.Left + offsetX < 0)
                    {
                        offsetX = -Margin.Left;
                    }
                    else if (offsetX > this.Width - LeastWidth)
                    {
                        // The chain is checked in order. Example, Width 10: offsetX 9 is cut to 8,
                        // leaving width 2; offsetX 8 leaves 2 <= 4, so it becomes 0 and nothing
                        // moves.
                        offsetX = this.Width - LeastWidth;
                    }
                    else if (this.Width - offsetX <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    if (this.Margin.Top + offsetY < 0)
                    {
                        offsetY = -Margin.Top;
                    }
                    else if (offsetY > this.Height - LeastWidth)
                    {
                        offsetY = this.Height - LeastWidth;
                    }
                    else if (this.Height - offsetY <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    // Margin, Width and Height change together so that the opposite corner stays
                    // where it was.
                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
                    this.Width -= offsetX;
                    this.Height -= offsetY;
                }
                else if (_CurrMoveType == MoveType.Left_Bottom)
                {
                    // The left edge follows the same rule as for Left_Top, and the bottom edge is
                    // handled below.
                    if (this.Margin.Left + offsetX < 0)
                    {
                        offsetX = -Margin.Left;
                    }
                    else if (offsetX > this.Width - LeastWidth)
                    {
                        offsetX = this.Width - LeastWidth;
                    }
                    else if (this.Width - offsetX <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    // The bottom edge may not pass the parent's ActualHeight - 1.
                    if (this.Margin.Top + this.Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - Margin.Top - this.Height;
                    }
                    else if (this.Height + offsetY < LeastWidth)
                    {
                        // Example: Height 10 and offsetY -9 give 1 < 2, so offsetY becomes -8 and
                        // the height ends at 2.
                        offsetY = LeastWidth-this.Height;
                    }
                    else if (this.Height + offsetY <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    // Only the left edge moves the margin; the bottom edge changes only the
                    // height.
                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top, 0, 0);
                    this.Width -= offsetX;
                    this.Height += offsetY;
                }
                else if (_CurrMoveType == MoveType.Right_Top)
                {
                    // The right edge is clamped to the parent's width, and the width may not fall
                    // below LeastWidth.
                    if (this.Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - Margin.Left - this.Width;
                    }
                    else if (this.Width + offsetX < LeastWidth)
                    {
                        offsetX = LeastWidth - this.Width;
                    }
                    else if (this.Width + offsetX <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    if (this.Margin.Top + offsetY < 0)
                    {
                        offsetY = -Margin.Top;
                    }
                    else if (offsetY > this.Height - LeastWidth)
                    {
                        offsetY = this.Height - LeastWidth;
                    }
                    else if (this.Height - offsetY <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    // Only the top edge moves the margin; the right edge changes only the width.
                    this.Margin = new Thickness(this.Margin.Left, this.Margin.Top + offsetY, 0, 0);
                    this.Height -= offsetY;
                    this.Width += offsetX;
                }
                else if (_CurrMoveType == MoveType.Right_Bottom)
                {
                    // The bottom-right corner uses the right-edge and bottom-edge rules, so the
                    // margin is never touched.
                    if (this.Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - Margin.Left - this.Width;
                    }
                    else if (this.Width + offsetX < LeastWidth)
                    {
                        offsetX = LeastWidth - this.Width;
                    }
                    else if (this.Width + offsetX <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    if (this.Margin.Top + this.Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - Margin.Top - this.Height;
                    }
                    else if (this.Height + offsetY < LeastWidth)
                    {
                        offsetY = LeastWidth - this.Height;
                    }
                    else if (this.Height + offsetY <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    this.Width += offsetX;
                    this.Height += offsetY;
                }
            }
        }

        /// <summary>
        /// Records what the coming drag acts on. Corner handles are checked before the body because
        /// they lie over it. If the pointer is over neither, the last value is kept.
        /// </summary>
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 定位点击的类型
            if (Left_Top.IsMouseOver)
            {
                _CurrMoveType = MoveType.Left_Top;
            }
            else if (Left_Bottom.IsMouseOver)
            {
                _CurrMoveType = MoveType.Left_Bottom;
            }
            else if (Right_Top.IsMouseOver)
            {
                _CurrMoveType = MoveType.Right_Top;
            }
            else if (Right_Bottom.IsMouseOver)
            {
                _CurrMoveType = MoveType.Right_Bottom;
            }
            else if (this.IsMouseOver)
            {
                _CurrMoveType = MoveType.WholeMove;
            }
        }

        /// <summary>
        /// Sets the cursor only while the control is selected: diagonal resize arrows over the
        /// handles, Left_Top and Right_Bottom NWSE and the other two NESW, and Hand anywhere else,
        /// since both remaining branches set Hand.
        /// </summary>
        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            if (Selected)
            {
                if (Left_Top.IsMouseOver)
                {
                    Cursor = Cursors.SizeNWSE;
                }
                else if (Left_Bottom.IsMouseOver)
                {
                    Cursor = Cursors.SizeNESW;
                }
                else if (Right_Top.IsMouseOver)
                {
                    Cursor = Cursors.SizeNESW;
                }
                else if (Right_Bottom.IsMouseOver)
                {
                    Cursor = Cursors.SizeNWSE;
                }
                else if (!Editable && IsMouseOver)
                {
                    Cursor = Cursors.Hand;
                }
                else
                {
                    Cursor = Cursors.Hand;
                }
            }
        }


        /// <summary>
        /// The enter and leave storyboards run only while the control is selected.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Selected)
            {
                ((Storyboard)Resources["OnMouseEnter1"]).Begin();
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Selected)
            {
                ((Storyboard)Resources["OnMouseLeave1"]).Begin();
            }

        }

        /// <summary>
        /// Shows a hand cursor over the Add and Delete buttons only when they can be used, that is
        /// when the control is selected and OperationPanel is shown.
        /// </summary>
        private void AddDelete_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Selected && OperationPanel.Visibility == Visibility.Visible)
            {
                Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Puts the arrow cursor back under the same condition on which the enter handler set the
        /// hand.
        /// </summary>
        private void AddDelete_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Selected && OperationPanel.Visibility == Visibility.Visible)
            {
                Cursor = Cursors.Arrow;
            }
        }
        #endregion

    }
}
