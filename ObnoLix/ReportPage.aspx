<%@ Page Language="C#" Inherits="ServerLogic.Reports.ReportPage" AutoEventWireup="true" %>
<%@ Register Assembly="CrystalDecisions.CrystalReports.Engine" Namespace="CrystalDecisions.Web" TagPrefix="CR" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Report</title>
</head>
<body>
    <form id="reportForm" runat="server">
        <CR:CrystalReportViewer ID="crystalReportViewer" runat="server" />
    </form>
</body>
</html>
