// Stand-in (compiled into ElreDor): EPPlus 5 and newer carry ExcelPackage.LicenseContext, which the code sets;
// EPPlus 4.5.3.3, the version used here, has no licence context. This C# 14 static extension property
// takes the value and changes nothing else.
namespace OfficeOpenXml
{
    public enum LicenseContext { NonCommercial, Commercial }
}

public static class ExcelPackageLicenseContextExtension
{
    private static OfficeOpenXml.LicenseContext? licenseContext;

    extension(OfficeOpenXml.ExcelPackage)
    {
        public static OfficeOpenXml.LicenseContext? LicenseContext
        {
            get => licenseContext;
            set => licenseContext = value;
        }
    }
}
