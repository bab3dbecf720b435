using System;
using System.Reflection;
using System.Windows.Forms;

namespace ICScanner
{
    /// <summary>
    /// Sets a filter's parameters: one track bar for each property that carries a
    /// FilterRangeParameter, between its Min and Max; moving a bar sets the property at once.
    /// </summary>
    public partial class FilterDialog : Form
    {
        /// <summary>Track bar steps per parameter unit.</summary>
        private const int Steps = 100;

        public FilterDialog(FilterBase filter)
        {
            InitializeComponent();
            Text = filter.GetType().Name;
            foreach (PropertyInfo property in filter.GetType().GetProperties())
            {
                FilterRangeParameter parameter = (FilterRangeParameter)Attribute.GetCustomAttribute(property, typeof(FilterRangeParameter));
                if (parameter == null)
                {
                    continue;
                }
                TrackBar bar = new TrackBar();
                bar.Minimum = (int)(parameter.Min * Steps);
                bar.Maximum = (int)(parameter.Max * Steps);
                bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, (int)(Convert.ToSingle(property.GetValue(filter, null)) * Steps)));
                bar.TickStyle = TickStyle.None;
                bar.Width = 240;
                bar.Scroll += (s, e) => property.SetValue(filter, Convert.ChangeType(bar.Value / (float)Steps, property.PropertyType), null);
                tableParameters.Controls.Add(new Label() { Text = parameter.Name, AutoSize = true, Anchor = AnchorStyles.Left });
                tableParameters.Controls.Add(bar);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
