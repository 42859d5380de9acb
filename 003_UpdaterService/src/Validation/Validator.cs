/*
 * Guards constructor arguments: ValidateObject logs the parameter name and throws
 * ArgumentNullException for a null value, and otherwise does nothing.
 */
using log4net;
using System;
using System.Reflection;
using System.Security.Principal;

namespace UpdaterService.Validation
{
    /// <summary>
    /// Class used to validate UpdaterService properties.
    /// </summary>
    public static class Validator
    {
        private readonly static ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///  Validates Object.
        /// </summary>
        /// <param name="inputObject">Input object</param>
        /// <param name="name">Name of input object</param>
        /// <exception cref="System.ArgumentNullException">If inputObject is null</exception>
        public static void ValidateObject(
            object inputObject,
            string name)
        {
            // Only null fails; empty strings and default values pass.
            if (inputObject == null)
            {
                Log.Error($"{name} is null.");
                throw new ArgumentNullException(name);
            }
        }
    }
}
