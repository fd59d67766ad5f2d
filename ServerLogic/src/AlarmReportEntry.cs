/*
 * Plain data holders for an alarm report row, mostly string fields plus a DateTime open date, and
 * for a bare alarm id.
 */
using System;

public class AlarmReportEntry
{
    public int Id;
    public string Status;
    public string Category;
    public string OpenDate;
    public DateTime OpenDateGraphDT;
    public string OpenDateGraph;
    public string Message;
    public string ScannerId;
    public string AssignedTo;
    public string CompletionDate;
    public string Detatils;
}
public class AlarmId
{
    public int Id { get; set; }
}
