/*
 * Two unit tests call the server logic classes directly, with no started program. One turns a port
 * LED command into its stored string and back through a Command row, and checks that the row's ID
 * and timestamp become the command ID. The other builds backup schedules of several kinds and
 * compares each computed next run with one worked out from the clock.
 */
using System;
using ServerLogic;
using ServerLogic.Models;
using Xunit;

namespace BackEnd.Tests
{
    public class ServerLogicTests
    {
        [Fact]
        public void ScannerCommandsAreStoredAndReadBackWithTheRowsId()
        {
            var command = new SetPortLedCommand(3, ScannerPortType.CC, 17, true);
            string stored = Command.SerializeCommand(command);

            var row = new Command { ID = 42, TimeStamp = "20261213101500" };
            var read = row.DeserializeCommand(stored) as SetPortLedCommand;

            Assert.NotNull(read);
            Assert.True(read.m_ledState);
            Assert.Equal(17, read.m_panelPortNum);
            Assert.Equal(ScannerPortType.CC, read.m_scannerPortType);
            // ID 42 and the row's timestamp come back joined by an underscore, and GetId and
            // GetTimeStamp split that string into its two parts again.
            Assert.Equal("42_20261213101500", read.m_commandID);
            Assert.Equal(42, Command.GetId(read.m_commandID));
            Assert.Equal("20261213101500", Command.GetTimeStamp(read.m_commandID));
        }

        [Fact]
        public void ScheduledJobsComputeTheirNextRun()
        {
            DateTime now = DateTime.Now;
            var job = new ScheduledBackup { Type = (int)SchedulingType.Daily, Frequency = 2, Hour = now.Hour };
            DateTime today = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            // The hour has begun, so the run moves Frequency days ahead.
            Assert.Equal(now > today ? today.AddDays(2) : today, job.CalculateScheduledDate());

            // DayOfWeek is tomorrow's, so the next run is tomorrow at 23:00 whatever the current
            // hour is.
            job = new ScheduledBackup { Type = (int)SchedulingType.Weekly, Frequency = 1, Hour = 23, DayOfWeek = (int)now.AddDays(1).DayOfWeek };
            Assert.Equal(new DateTime(now.Year, now.Month, now.Day, 23, 0, 0).AddDays(1), job.CalculateScheduledDate());

            job = new ScheduledBackup { Type = (int)SchedulingType.Minutely, Frequency = 5 };
            DateTime next = job.CalculateScheduledDate();
            Assert.Equal(0, next.Second);
            Assert.InRange((next - now).TotalMinutes, 4, 5);

            // Nothing scheduled never runs.
            job = new ScheduledBackup { Type = (int)SchedulingType.Nothing };
            Assert.Equal(DateTime.MaxValue, job.CalculateScheduledDate());
        }
    }
}
