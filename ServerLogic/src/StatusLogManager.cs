/*
 * Sets and clears per-category status messages. Each call updates the timestamp of the StatusLog
 * row whose ID equals the category's integer value. It then records that row with ChangeMonitor as
 * an insert (AddMessage) or a delete (ClearMessage).
 */
using System;
using System.Linq;
using ServerLogic.Models;
using ServerLogic.Models;
using System.Data;
using CommonServersLib.Translations;

namespace ServerLogic
{
	public class StatusLogManager
	{
		public static void AddMessage(StatusLogCategory category)
		{
			using (WebEntityWrapper webEntity = new WebEntityWrapper())
			{
				WebEntities context = webEntity.Context;
				// A row must already exist for the category; otherwise statusLog is null and the
				// next line throws.
				StatusLog statusLog = context.StatusLogs.Where(l => l.StatusLogID == (int)category).FirstOrDefault();
				statusLog.Timestamp = DateTime.Now.ToUniversalTime();
				context.SaveChanges();
				ChangeMonitor.Instance.SetChange(context, statusLog, ChangeStatus.Insert);
				context.SaveChanges();
			}
		}

		public static void ClearMessage(StatusLogCategory category)
		{
			using (WebEntityWrapper webEntity = new WebEntityWrapper())
			{
				WebEntities context = webEntity.Context;
				StatusLog statusLog = context.StatusLogs.Where(l => l.StatusLogID == (int)category).FirstOrDefault();
				statusLog.Timestamp = DateTime.Now.ToUniversalTime();
				context.SaveChanges();
				ChangeMonitor.Instance.SetChange(context, statusLog, ChangeStatus.Delete);
				context.SaveChanges();
			}
		}
	}
}
