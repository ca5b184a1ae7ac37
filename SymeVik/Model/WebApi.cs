namespace SymeVik.Model
{
    /// <summary>
    /// Request and answer of the vendor's activation call (WebApiHelper.GetActivate): the
    /// registration details sent, and the licence key returned.
    /// </summary>
    public class ActivateModel
    {
        public string ProductCode { get; set; }
        public string RegisteredName { get; set; }
        public string RegisteredEmailAddress { get; set; }
        public string CompanyName { get; set; }
        public string RegistrationNumber { get; set; }
        public string LicenseKey { get; set; }
    }

    /// <summary>
    /// Answer of the update check (WebApiHelper.GetUpdateCheck).
    /// </summary>
    public class ProductModel
    {
        public double LatestVersion { get; set; }
    }

    /// <summary>
    /// A message to the vendor (WebApiHelper.SubmitFeedback).
    /// </summary>
    public class FeedbackModel
    {
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The body of a refused call (HTTP 400).
    /// </summary>
    public class ApiResult
    {
        public string Message { get; set; }
    }
}
