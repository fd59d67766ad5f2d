<%@ Page Language="C#" Inherits="ServerLogic.Reports.TempReport" AutoEventWireup="true" %>
<%@ Register Assembly="CrystalDecisions.CrystalReports.Engine" Namespace="CrystalDecisions.Web" TagPrefix="CR" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Report</title>
</head>
<body>
    <form id="form1" runat="server">
        <CR:CrystalReportSource ID="CrystalReportSource1" runat="server" />
        <CR:CrystalReportViewer ID="CrystalReportViewer1" runat="server" ReportSourceID="CrystalReportSource1" />
    </form>
</body>
</html>
