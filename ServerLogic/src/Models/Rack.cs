using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using CommonServersLib.Translations;

namespace ServerLogic.Models {
	[Serializable]
	[EdmEntityType(NamespaceName = "ServerLogic", Name = "Rack")]
	[DataContract(IsReference = true)]
	public partial class Rack : Location {		
		/// <summary>
		/// Create a new Rack object.
		/// </summary>
		/// <param name="locationID">Initial value of the LocationID property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="type">Initial value of the Type property.</param>
		/// <param name="sequentialNum">Initial value of the SequentialNum property.</param>
		/// <param name="numberOfU">Initial value of the NumberOfU property.</param>
		public static Rack CreateRack(int locationID, string name, int type, int sequentialNum, int numberOfU) {
			Rack rack = new Rack();
			rack.LocationID = locationID;
			rack.Name = name;
			rack.Type = type;
			rack.SequentialNum = sequentialNum;
			rack.NumberOfU = numberOfU;
			return rack;
		}

		#region Primitive Properties
		
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public int NumberOfU {
			get {
				return _NumberOfU;
			}
			set {
				OnNumberOfUChanging(value);
				ReportPropertyChanging("NumberOfU");
				_NumberOfU = StructuralObject.SetValidValue(value, "NumberOfU");
				ReportPropertyChanged("NumberOfU");
				OnNumberOfUChanged();
			}
		}
		private int _NumberOfU;
		partial void OnNumberOfUChanging(int value);
		partial void OnNumberOfUChanged();
		
		#endregion

		#region Navigation Properties
		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("ServerLogic", "FK_RackEquipment_Rack", "RackEquipment")]
		public EntityCollection<RackEquipment> RackEquipment {
			get {
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<RackEquipment>("ServerLogic.FK_RackEquipment_Rack", "RackEquipment");
			}
			set {
				if ((value != null)) {
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<RackEquipment>("ServerLogic.FK_RackEquipment_Rack", "RackEquipment", value);
				}
			}
		}
		#endregion

		#region Methods

		[OnDeserialized]
		void OnDeserialized(StreamingContext context) {
			// A rack arriving with LocationID 0 is given Type 7 on deserialization.
			if(LocationID == 0)
				this.Type = (int)LocationType.Rack;
		}

		/// <summary>
		/// Returns the free unit numbers in descending order, from NumberOfU down to 1.
		/// equipToExclude's own units count as free, so it can be repositioned over them.
		/// Multi-unit items occupy Unum down to Unum-Usize+1, e.g. Unum 16 with Usize 3 removes 16,
		/// 15 and 14.
		/// </summary>
		public List<int> GetFreeUnits(RackEquipment equipToExclude) {
			List<int> result = new List<int>();
			for (int unum = NumberOfU; unum > 0; unum--)
				result.Add(unum);
			
			if (!RackEquipment.IsLoaded)
				RackEquipment.Load();

			foreach (RackEquipment item in RackEquipment) {
				if (equipToExclude == null || item.EquipID != equipToExclude.EquipID) {
					result.Remove(item.Unum.Value);
					if (item.Usize > 1) {
						//We enter this block if the item is blade server or has multiple units
						//We need to mark the rest of Us in the rack as free since the server actual unum is
						//the topmost u in occupied units 
						//For example blade server occupies two units starting with unum = 16.
						// The bottom unit (unum = 15) needs to be considered free, but tha aco database
						//indicates the unum as 16
						for (int unitNum = item.Usize.Value - 1; unitNum > 0; unitNum--) {							
							if (result.Contains(item.Unum.Value - unitNum))
								result.Remove(item.Unum.Value - unitNum);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Scans downward from uNum and accepts a position i only when units i..i-Usize+1 are all
		/// free. Accepted positions must be stacked exactly Usize apart. rackEquipment.Unum is left
		/// at the last accepted position. Example: Usize 2, uNum 10, count 2, with units 10..7
		/// free, gives [10, 8]. uNum must have a value. A null count never stops the loop early and
		/// never triggers the shortfall check.
		/// </summary>
		public List<int> CalculateFreePositions(RackEquipment rackEquipment, int? count,  int? uNum, bool excludeEquipment) {
			List<int> freeUnits;
			if(excludeEquipment)
				freeUnits = GetFreeUnits(rackEquipment);
			else {
				//When we do a.max(b) we should take into account also the unum of the one we wish to exclude
				//Otherwise, the algortihm returns an error 
				freeUnits = GetFreeUnits(null);
			}

			List<int> result = new List<int>();
			int equipSize = rackEquipment.Usize.Value;
			bool validUnitRange = false;
			bool hasInvalidUnitRange = true;

			//Search from the top of the rack
			for (int i = uNum.Value; i > 0; i--) {
				bool continueLoop = false;
				//Check Us that may can be occuiped by the equipment. equipSize is the Us 
				for (int j = 0; j < equipSize; j++) {					
					//If a certain US is not free then skip checking the other Us for thos this iteration
					if (freeUnits.Contains(i-j) == false) {
						continueLoop = true;
						break;
					}
				}	
				
				//At least one of the units is occupied therefore we try next position
				if (continueLoop == true) {
					continue;
				}

				//If we are here it means that we found enough free Us to accomodate the equipment
				//Now we need to check if one of the Us is within the specified range so that the range
				//would not be violated
				if (i >= (uNum - (equipSize - 1)) && i <= (uNum + (equipSize - 1)))
				{
					validUnitRange = true;
				}

				result.Add(i);
				rackEquipment.Unum = i;

				//Check are the free Us adjacent
				if (result.Count > 1) {
					int lastIndx = result.Count;
					int calc = Math.Abs(result[lastIndx - 1] - result[lastIndx - 2]);

					if (calc != equipSize) {
						hasInvalidUnitRange = false;
						break;
					}
				}
				if (result.Count == count)
					break;

				//shift i
				i = i - (equipSize - 1);
			}

			//If there are not enough free Us to accomodate the equipment or one of the Us
			//is out of permitted range then throw an exception
			if (result.Count < count || validUnitRange == false || hasInvalidUnitRange == false) {
				throw new InvalidOperationException(string.Format(TranslationManager.GetMessage("WorkArea_Rack_NotEnoughSpace"), Name));
            }

			return result;
		}

		#endregion
	}
}
