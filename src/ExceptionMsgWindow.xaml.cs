/*
 * Lists logged error records for a date range in a grid and shows one record in a detail panel.
 * The constructor stores the range in ExStartDate and ExEndDate and loads at once. The query
 * button rewrites those bounds and reloads through the same LoadExceptionMsgs, double-click fills
 * the panel, and the return button hides it again.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using XFMsgPushClient.Model;

namespace XFMsgPushClient
{
    /// <summary>
    /// ExceptionMsgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExceptionMsgWindow : Window
    {
        private DateTime ExStartDate;
        private DateTime ExEndDate;
        public ExceptionMsgWindow(DateTime startDatetime, DateTime endDatetime)
        {
            InitializeComponent();
            ExStartDate = startDatetime;
            ExEndDate = endDatetime;
            LoadExceptionMsgs();
        }

        private void LoadExceptionMsgs()
        {
            // When LogUtil.Log is null the grid keeps its previous ItemsSource, so a query then
            // shows the earlier list rather than an empty one.
            if (LogUtil.Log != null)
                DgMsgList.ItemsSource = new ObservableCollection<ErrorMsg>(LogUtil.Log.ReadLog(ExStartDate, ExEndDate));
        }

        private void DgMsgList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ErrorMsg selectExMsg = (ErrorMsg)DgMsgList.SelectedItem;
            // SelectedItem is null when the double-click lands outside any row, and the cast
            // passes null through, so nothing is shown.
            if (selectExMsg == null) return;
            TxtCurrentUserCode.Text = selectExMsg.CurrentUserCode;
            TxtExMsg.Text = selectExMsg.ExMsg;
            TxtExDateTime.Text = selectExMsg.ExDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            TxtExMethod.Text = selectExMsg.ExMethod;
            // Clearing first keeps only the chosen record's stack trace, since each double-click
            // would otherwise append below the last one.
            TxtStackTrace.Document.Blocks.Clear();
            Paragraph p = new Paragraph();
            Run run = new Run(selectExMsg.ExStackTrace);
            p.Inlines.Add(run);
            TxtStackTrace.Document.Blocks.Add(p);
            MsgDetails.Visibility = Visibility.Visible;
        }

        private void BtnReturn_Click(object sender, RoutedEventArgs e)
        {
            MsgDetails.Visibility = Visibility.Collapsed;
        }

        private void BtnQuery_Click(object sender, RoutedEventArgs e)
        {
            // An empty picker keeps the earlier bound, so one side of the range can change alone.
            // The end date runs to the next midnight, so the whole chosen day is listed.
            if (DpStartDt.Text != "") ExStartDate = Convert.ToDateTime(DpStartDt.Text);
            if (DpEndDt.Text != "") ExEndDate = Convert.ToDateTime(DpEndDt.Text).AddDays(1);
            LoadExceptionMsgs();
        }
    }
}
