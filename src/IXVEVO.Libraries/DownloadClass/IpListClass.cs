/*
 * Tallies successes and cautions per IP address string. SetCurrentIpAddress selects the tally,
 * creating a zeroed one for a new address. The two increment methods then add to that tally, and
 * do nothing until one is selected.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Libraries.Download
{
    public class IpListClass
    {
        private class IpAddressCounts
        {
            public int m_iSuccesses = 0;
            public int m_iCautions = 0;
        }
        private Dictionary<string, IpAddressCounts> m_dictIpAddresses = new Dictionary<string, IpAddressCounts>();
        private IpAddressCounts m_currentIpAddressCounts = null;
        public void SetCurrentIpAddress(string strIpAddress)
        {
            // On a miss TryGetValue leaves the current tally null, so it is replaced at once by
            // the new, stored entry.
            if (!m_dictIpAddresses.TryGetValue(strIpAddress, out m_currentIpAddressCounts))
            {
                m_currentIpAddressCounts = new IpAddressCounts();
                m_dictIpAddresses.Add(strIpAddress, m_currentIpAddressCounts);
            }
        }
        public void IncIpAddressSuccesses()
        {
            if (m_currentIpAddressCounts != null)
            {
                m_currentIpAddressCounts.m_iSuccesses++;
            }
        }
        public void IncIpAddressCautions()
        {
            if (m_currentIpAddressCounts != null)
            {
                m_currentIpAddressCounts.m_iCautions++;
            }
        }
    }
}
