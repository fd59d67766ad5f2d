using System.Runtime.Serialization;

namespace ServerLogic.Models
{/// <summary>
    /// Respresents the WorkOrder he should start
    /// </summary>
    [DataContract]
    public class WoId
    {
        /// <summary>
        /// Gets or sets the Work Order Id
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// No parameterless constructor; DataContractSerializer creates instances without calling
        /// constructors.
        /// </summary>
        public WoId(int id)
        {
            Id = id;
        }
    }
}
