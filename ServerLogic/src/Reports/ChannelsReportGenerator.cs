/*
 * Builds the channels report from two string dictionaries, one of filters and one of charts. The
 * constructor loads ChannelsReport.rpt from disk into one ChannelsReport instance, and every call
 * to Generate changes and returns that same instance. Generate validates and parses the filters
 * into ChannelsFilters, queries and sorts the channels, writes a filter summary into the Header
 * section, and suppresses chart sections based on the chart request and the data. It then binds
 * the list as the data source and translates the captions. The chart helpers share the inherited
 * _areGraphsShown flag, which ShowHideCharts reads after both have run.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Translations = CommonServersLib.Translations;

namespace ServerLogic.Reports
{
    public class ChannelsReportGenerator : ReportGenerator
    {
        private ChannelsReport _channelsReportDocument;

        public ChannelsReportGenerator()
        {
            // Tags this generator with the channels template category.
            _category = ReportTemplateCategory.ChannelsReportTemplate;
            _channelsReportDocument = new ChannelsReport();
            // Loads the template from a Reports folder under the application base directory, not
            // from the embedded resource named in ChannelsReport.
            _channelsReportDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports\\ChannelsReport.rpt"));
            // Unhides the section whose name is held in the inherited _brandHeaderName, so that
            // header prints.
            _channelsReportDocument.ReportDefinition.Sections[_brandHeaderName].SectionFormat.EnableSuppress = false;
        }

        public override ReportDocument ReportDocument
        {
            get { return _channelsReportDocument; }
        }

        /// <summary>
        /// Order matters here: the charts need the queried list to check for data, and the data
        /// source and captions are applied last to the already configured document.
        /// </summary>
        protected override ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts)
        {
            //******************************************CREATION FILTER***********************************************
            ChannelsFilters channelsFilters = ParseFilters(filters);

            //*********************************************QUERY******************************************************
            List<Channel> reportList = channelsFilters == null ? new List<Channel>() : ChannelManager.GetReportChannels(channelsFilters);

            // Sorts by scanner first, then RackEndDevice, hardware type and status, so rows from
            // the same scanner stay together.
            reportList = reportList.OrderBy(c => c.ScannerId).ThenBy(c => c.RackEndDevice).ThenBy(c => c.HwType).ThenBy(c => c.Status).ToList();

            // If filters are null, CreateFilterText returns an empty string and the header gets no
            // filter lines.
            ShowFilterText(CreateFilterText(channelsFilters), _channelsReportDocument.Header);

            ShowHideCharts(charts, reportList);

            _channelsReportDocument.SetDataSource(reportList);
            LocalizeCaptions();

            return _channelsReportDocument;
        }

        /// <summary>
        /// The base localization runs first. Then each TextObject that is a text or field heading
        /// tries the caption for its text plus "_DCDISABLED" before the plain text, and it keeps
        /// its current text if neither exists. Example: text "STATUS" looks up "STATUS_DCDISABLED"
        /// first and uses "STATUS" only if that lookup returns null.
        /// </summary>
        protected override void LocalizeCaptions(ReportDocument reportDocument)
        {
            SiteLicenseService.LicensingManager license;
            license = SiteLicenseService.LicensingManager.Instance;
            license.GetGeneral();

            base.LocalizeCaptions(ReportDocument);

            foreach (Section reportDocumentSection in reportDocument.ReportDefinition.Sections)
            {
                foreach (ReportObject reportObject in reportDocumentSection.ReportObjects)
                {
                    if (reportObject.Kind == ReportObjectKind.FieldHeadingObject || reportObject.Kind == ReportObjectKind.TextObject)
                    {
                        // The as-cast skips any object of those two kinds that is not a
                        // TextObject.
                        TextObject textObject = reportObject as TextObject;
                        if (textObject != null)
                        {
                            string caption = Translations.TranslationManager.GetCaption(textObject.Text + "_DCDISABLED");
                            if (caption == null)
                            {
                                caption = Translations.TranslationManager.GetCaption(textObject.Text);
                            }

                            if (caption != null)
                            {
                                textObject.Text = caption;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null if any key falls outside the allowed set. Generate then queries nothing and
        /// the report has no rows. ConnectType and ChannelsType pass validation, but neither is
        /// read into the result. ScannerId uses the WithNone parser, while HWType and Status use
        /// the plain one.
        /// </summary>
        private ChannelsFilters ParseFilters(Dictionary<string, string> filters)
        {
            if (!IsValidChannelsReportFiltering(filters))
            {
                return null;
            }
            return new ChannelsFilters()
            {
                HWTypes = ParseIntList(filters, "HWType"),
                StatusIds = ParseIntList(filters, "Status"),
                ScannerIds = ParseIntListWithNone(filters, "ScannerId")
            };
        }

        /// <summary>
        /// HW types and statuses are rendered through the PanelHWType and OutletServerStatus enums,
        /// and scanner ids as plain integers, each under its translated heading.
        /// </summary>
        private string CreateFilterText(ChannelsFilters channelsFilters)
        {
            StringBuilder filterText = new StringBuilder();
            if (channelsFilters == null)
                return filterText.ToString();

            CreateFilterTextEnum(filterText, Translations.TranslationManager.GetCaption("PANELHWTYPE"), channelsFilters.HWTypes, typeof(PanelHWType));
            CreateFilterTextEnum(filterText, Translations.TranslationManager.GetCaption("STATUSES"), channelsFilters.StatusIds, typeof(OutletServerStatus));
            CreateFilterTextIntList(filterText, Translations.TranslationManager.GetCaption("SCANNERSLIST"), channelsFilters.ScannerIds);

            return filterText.ToString();
        }

        /// <summary>
        /// The key check is case-sensitive with Equals, so "status" fails. An empty dictionary
        /// passes.
        /// </summary>
        private static bool IsValidChannelsReportFiltering(Dictionary<string, string> filtering)
        {
            foreach (var key in filtering.Keys.ToList())
            {
                if (!key.Equals("ConnectType") && !key.Equals("HWType") && !key.Equals("ChannelsType") && !key.Equals("Status") && !key.Equals("ScannerId"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An invalid chart dictionary is replaced with an empty one, which suppresses every chart
        /// section. Both helpers must run before _areGraphsShown is read, because only they set the
        /// flag to true in this file.
        /// </summary>
        private void ShowHideCharts(Dictionary<string, string> charts, List<Channel> channelList)
        {
            if (!IsValidChannelsReportCharts(charts))
            {
                charts = new Dictionary<string, string>();
            }

            ShowOrHideScannerIDChartsInChannelsReport(charts, channelList);

            ShowOrHideStatusChartsInChannelsReport(charts, channelList);

            if (_areGraphsShown)
            {
                // The charts keep the first page, and the entries start on the next.
                _channelsReportDocument.ReportHeaderEntriesSection.SectionFormat.EnableNewPageBefore = true;
            }
            else
            {
                // With no visible charts, the statistics header is hidden too.
                _channelsReportDocument.ReportHeaderStatisticsSection.SectionFormat.EnableSuppress = true;
            }
        }

        /// <summary>
        /// If the key is missing or the list is empty, the group count is 0 and all three variants
        /// are hidden. Otherwise the requested variant stays and the other two are suppressed. A
        /// value other than Pie, Bar or Both suppresses none of them but still sets
        /// _areGraphsShown.
        /// </summary>
        private void ShowOrHideScannerIDChartsInChannelsReport(Dictionary<string, string> charts, List<Channel> channelList)
        {
            if (!charts.ContainsKey("DistributionByScannerID") || channelList.GroupBy(a => a.ScannerId).Count() < 1)
            {
                _channelsReportDocument.SectionChannelByScannerPie.SectionFormat.EnableSuppress = true;
                _channelsReportDocument.SectionChannelByScannerBar.SectionFormat.EnableSuppress = true;
                _channelsReportDocument.SectionChannelByScannerBoth.SectionFormat.EnableSuppress = true;
                return;
            }

            switch (charts["DistributionByScannerID"])
            {
                case "Pie":
                    _channelsReportDocument.SectionChannelByScannerBar.SectionFormat.EnableSuppress = true;
                    _channelsReportDocument.SectionChannelByScannerBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _channelsReportDocument.SectionChannelByScannerPie.SectionFormat.EnableSuppress = true;
                    _channelsReportDocument.SectionChannelByScannerBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Both":
                    _channelsReportDocument.SectionChannelByScannerPie.SectionFormat.EnableSuppress = true;
                    _channelsReportDocument.SectionChannelByScannerBar.SectionFormat.EnableSuppress = true;
                    break;
            }

            _areGraphsShown = true;
        }

        /// <summary>
        /// Same rules as the scanner charts, applied to the DistributionByStatus key and grouped by
        /// Status.
        /// </summary>
        private void ShowOrHideStatusChartsInChannelsReport(Dictionary<string, string> charts, List<Channel> channelList)
        {
            if (!charts.ContainsKey("DistributionByStatus") || channelList.GroupBy(a => a.Status).Count() < 1)
            {
                _channelsReportDocument.SectionChannelByStatusPie.SectionFormat.EnableSuppress = true;
                _channelsReportDocument.SectionChannelByStatusBar.SectionFormat.EnableSuppress = true;
                _channelsReportDocument.SectionChannelByStatusBoth.SectionFormat.EnableSuppress = true;
                return;
            }

            switch (charts["DistributionByStatus"])
            {
                case "Pie":
                    _channelsReportDocument.SectionChannelByStatusBar.SectionFormat.EnableSuppress = true;
                    _channelsReportDocument.SectionChannelByStatusBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _channelsReportDocument.SectionChannelByStatusPie.SectionFormat.EnableSuppress = true;
                    _channelsReportDocument.SectionChannelByStatusBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Both":
                    _channelsReportDocument.SectionChannelByStatusPie.SectionFormat.EnableSuppress = true;
                    _channelsReportDocument.SectionChannelByStatusBar.SectionFormat.EnableSuppress = true;
                    break;
            }

            _areGraphsShown = true;
        }

        /// <summary>
        /// Fails on any key other than the two chart names, or on any value that starts with "[",
        /// so {"DistributionByStatus":"[Pie]"} turns off all charts.
        /// </summary>
        private static bool IsValidChannelsReportCharts(Dictionary<string, string> charts)
        {
            foreach (var key in charts.Keys.ToList())
            {
                if (!key.Equals("DistributionByScannerID") && !key.Equals("DistributionByStatus"))
                {
                    return false;
                }
            }
            foreach (var value in charts.Values.ToList())
            {
                if (value.StartsWith("["))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
