// Stand-in for Microsoft.Reporting.WinForms.ReportViewer, which no registry here serves: a plain
// holder of one LocalReport, with nothing to show on screen.
using System;

namespace Microsoft.Reporting.WinForms
{
    public enum ProcessingMode { Local, Remote }

    public class ReportViewer : IDisposable
    {
        readonly LocalReport _localReport = new LocalReport();

        public ProcessingMode ProcessingMode { get; set; }

        /// <summary>The same report every time, so parameters set through it are kept.</summary>
        public LocalReport LocalReport
        {
            get { return _localReport; }
        }

        /// <summary>Reads the report definition again, as the viewer does before showing it.</summary>
        public void RefreshReport()
        {
            _localReport.LoadDefinition();
        }

        public void Dispose()
        {
        }
    }
}
