<%@ WebService Language="C#" CodeBehind="../002_part/src/ScannerService.asmx.cs" Class="ScannerService" %>
