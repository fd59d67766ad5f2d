/*
 * Exception that carries a licensing service response result, set by the constructor and
 * replaceable through Result.
 */
using System;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
    public class LicensingException : Exception
    {
        private LicenseResponseResult m_result;

        public LicenseResponseResult Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public LicensingException(LicenseResponseResult result)
        {
            m_result = result;
        }
    }
}
