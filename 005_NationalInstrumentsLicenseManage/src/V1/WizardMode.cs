#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace NationalInstruments.LicenseManagement.NilmCompatibility.V1 {

  #region Enums
  /// <summary>
  /// Mode to launch the wizard in
  /// </summary>
  public enum WizardMode {
    /// <summary>
    /// Unknown action
    /// </summary>
    [pbr::OriginalName("WIZARD_MODE_UNSPECIFIED")] Unspecified = 0,
    /// <summary>
    /// Launches the license manager and shows the user how to obtain a request
    /// code for their product.
    /// </summary>
    [pbr::OriginalName("WIZARD_MODE_LAUNCH_PRODUCT")] LaunchProduct = 1,
    /// <summary>
    /// Takes the user through the process of using a request code
    /// to activate licenses.
    /// </summary>
    [pbr::OriginalName("WIZARD_MODE_ACTIVATE_REQUEST")] ActivateRequest = 2,
    /// <summary>
    /// Takes the user through the process of activating all the licenses
    /// for the products in the given parent directory.
    /// </summary>
    [pbr::OriginalName("WIZARD_MODE_ACTIVATE_ALL")] ActivateAll = 3,
    /// <summary>
    /// Takes the user through the process of extending the evaluation of licenses
    /// for the products using the requests codes for those licenses.
    /// </summary>
    [pbr::OriginalName("WIZARD_MODE_EXTEND_EVALUATION_REQUEST")] ExtendEvaluationRequest = 4,
  }

  #endregion

}

#endregion Designer generated code
