/*
 * Declares a contract for objects that carry a single test point property.
 */
namespace Agilent.Exquisitor.Compact.PropertiesExtensibility
{
    public interface ITestPointProperties
    {
        TestPointPropertyBase TestPointProperty { get; set; }
    }
}
