/*
 * Modal dialog for choosing any set of the 24 hours plus one minute and second. The caller passes
 * the current hours as a comma-separated string. After an OK result it reads SelectedHours, Minute
 * and Second. Only the OK click handler fills SelectedHours, so after Cancel it stays null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NorreZo
{
  public class HourSetDialog : Form
  {
    private CheckedListBox list = new CheckedListBox();
    private NumericUpDown minute = new NumericUpDown();
    private NumericUpDown second = new NumericUpDown();
    /// <summary>
    /// Unpadded hours joined by commas, such as "1,5,17".
    /// </summary>
    public string SelectedHours { get; private set; }
    public int Minute { get { return (int)minute.Value; } }
    public int Second { get { return (int)second.Value; } }

    public HourSetDialog(string selected, int m, int s)
    {
      Text = "Repeated Hour Sets";
      Width = 410; Height = 505;
      StartPosition = FormStartPosition.CenterParent;
      FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;

      TableLayoutPanel root = new TableLayoutPanel();
      root.Dock = DockStyle.Fill; root.RowCount = 5; root.ColumnCount = 2; root.Padding = new Padding(12);
      root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
      root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      Controls.Add(root);

      Label head = new Label();
      head.Text = "Select every hour when this same file should play.";
      head.Dock = DockStyle.Fill; head.AutoSize = true;
      root.Controls.Add(head, 0, 0); root.SetColumnSpan(head, 2);

      list.Dock = DockStyle.Fill;
      list.MultiColumn = true;
      list.ColumnWidth = 70;
      list.CheckOnClick = true;
      for (int h = 0; h < 24; h++) list.Items.Add(h.ToString("00"));
      // Wrapping the text in commas lets each hour be found as ",h," with no partial hits. From
      // "1, 5,17" the text ",1,5,17," checks 1, 5 and 17, but not 7 or 15. Padded hours such as
      // "05" check nothing.
      string selectedList = "," + (selected ?? "").Replace(" ", "") + ",";
      for (int h = 0; h < 24; h++) if (selectedList.Contains("," + h.ToString() + ",")) list.SetItemChecked(h, true);
      root.Controls.Add(list, 0, 1); root.SetColumnSpan(list, 2);

      // Values are clamped to 0..59 first, because setting Value outside Minimum..Maximum throws.
      minute.Minimum = 0; minute.Maximum = 59; minute.Value = Math.Max(0, Math.Min(59, m));
      second.Minimum = 0; second.Maximum = 59; second.Value = Math.Max(0, Math.Min(59, s));
      root.Controls.Add(new Label() { Text = "Minute", TextAlign = ContentAlignment.MiddleRight, Dock = DockStyle.Fill }, 0, 2);
      root.Controls.Add(minute, 1, 2);
      root.Controls.Add(new Label() { Text = "Second", TextAlign = ContentAlignment.MiddleRight, Dock = DockStyle.Fill }, 0, 3);
      root.Controls.Add(second, 1, 3);

      Button ok = new Button();
      ok.Text = "OK"; ok.DialogResult = DialogResult.OK; ok.Width = 80;
      Button cancel = new Button();
      cancel.Text = "Cancel"; cancel.DialogResult = DialogResult.Cancel; cancel.Width = 80;
      FlowLayoutPanel buttons = new FlowLayoutPanel();
      buttons.Dock = DockStyle.Fill; buttons.FlowDirection = FlowDirection.RightToLeft;
      buttons.Controls.AddRange(new Control[] { cancel, ok });
      root.Controls.Add(buttons, 0, 4); root.SetColumnSpan(buttons, 2);
      AcceptButton = ok; CancelButton = cancel;

      ok.Click += delegate
      {
        List<string> hours = new List<string>();
        // Items show padded text like "07". Parsing them back to int gives "7", the same form the
        // constructor reads.
        foreach (object item in list.CheckedItems) hours.Add(int.Parse((string)item).ToString());
        SelectedHours = string.Join(",", hours.ToArray());
      };
    }
  }
}
