/*
 * Holds the equipment and location lists that make up a search filter.
 */
using System.Collections.Generic;

namespace ServerLogic.Models
{
    public class AdvancedSearchFilter
    {
        public List<RackEquipment> Equipments;
        public List<Location> Locations;
    }
}
