namespace BrabeRixLicensing
{
    // The edition byte of a licence payload (ParsePayload accepts 1..4).
    public enum LicenseEdition { Light = 1, Pro = 2, Station = 3, Production = 4 }
}
