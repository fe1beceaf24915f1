namespace Valvavel.Comm
{
	/// <summary>
	/// Addresses a message to one kind of device; every message sent to it starts with these.
	/// </summary>
	public class DeviceMessageHeader
	{
		public DeviceMessageHeader(ManufacturerID manufacturerID, FamilyID familyID, ProductID productID)
		{
			ManufacturerID = manufacturerID;
			FamilyID = familyID;
			ProductID = productID;
		}

		public ManufacturerID ManufacturerID { get; }

		public FamilyID FamilyID { get; }

		public ProductID ProductID { get; }
	}
}
