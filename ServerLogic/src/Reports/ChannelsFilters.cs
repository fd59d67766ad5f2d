/*
 * Holds the three id lists that ChannelsReportGenerator.ParseFilters fills from the request filter
 * dictionary.
 */
using ServerLogic.Models;
using System.Collections.Generic;

namespace ServerLogic.Reports
{
   public class ChannelsFilters
    {

        public List<int> HWTypes ;
        public List<int> StatusIds;
        public List<int> ScannerIds;

    }
}
