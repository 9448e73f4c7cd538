/*
 * Creates ICheckoutResults from a service client adapter plus a results ID.
 */
namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal interface ICheckoutResultsFactory
    {
        ICheckoutResults Create(INilmCompatibilityServiceClientAdapter nilmCompatibilityServiceClientAdapter, string resultsId);
    }
}
