<%@ WebService Language="C#" CodeBehind="src/ScannerService.asmx.cs" Class="ScannerService" %>
