/*
 * Data contract that carries one integer outlet identifier.
 */
using System.Runtime.Serialization;

namespace ServerLogic
{
  [DataContract]
  public class OutletId
  {
    #region Public Properties

    [DataMember]
    public int Id { get; set; }

    #endregion
  }
}
