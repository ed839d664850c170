// Stand-in for the cloud-credit meter (CCManager.MeteringClient): prices an analysis from its points and
// quality, and keeps each user's credit account and services in memory. The real metering service
// cannot be had. An account starts with no credits and no service; only a caller's own GiveCredits /
// GiveService (a test) can give it some.
using System;
using System.Collections.Generic;

namespace CCManager
{
    public static class MeteringClient
    {
        /// <summary>The service a user needs for an analysis of each quality.</summary>
        public static Dictionary<AnalysisQuality, string> AnalysisQualitySvcTypeMap { get; } = new Dictionary<AnalysisQuality, string>
        {
            { AnalysisQuality.Low, "LightingAnalysis.Standard" },
            { AnalysisQuality.High, "LightingAnalysis.Standard" },
            { AnalysisQuality.Medium, "LightingAnalysis.Standard" },
            { AnalysisQuality.SolarAccess, "LightingAnalysis.SolarAccess" },
            { AnalysisQuality.SDA, "LightingAnalysis.SDA" },
            { AnalysisQuality.SDA_Insight, "LightingAnalysis.SDA" },
            { AnalysisQuality.SDA_HighRes, "LightingAnalysis.SDA" },
            { AnalysisQuality.SDA_Insight_HighRes, "LightingAnalysis.SDA" },
            { AnalysisQuality.FREE, "LightingAnalysis.Standard" },
            { AnalysisQuality.FULL, "LightingAnalysis.Standard" },
            { AnalysisQuality.HALF, "LightingAnalysis.Standard" },
            { AnalysisQuality.QUARTER, "LightingAnalysis.Standard" },
        };

        /// <summary>Credits charged per 1000 points, by quality (the stand-in gives no quality away for nothing).</summary>
        private static readonly Dictionary<AnalysisQuality, double> CreditsPerThousandPoints = new Dictionary<AnalysisQuality, double>
        {
            { AnalysisQuality.Low, 1.0 },
            { AnalysisQuality.High, 2.0 },
            { AnalysisQuality.Medium, 1.5 },
            { AnalysisQuality.SolarAccess, 1.0 },
            { AnalysisQuality.SDA, 4.0 },
            { AnalysisQuality.SDA_Insight, 4.0 },
            { AnalysisQuality.SDA_HighRes, 8.0 },
            { AnalysisQuality.SDA_Insight_HighRes, 8.0 },
            { AnalysisQuality.FREE, 1.0 },
            { AnalysisQuality.FULL, 2.0 },
            { AnalysisQuality.HALF, 1.0 },
            { AnalysisQuality.QUARTER, 0.5 },
        };

        private class Account
        {
            public double Credits;
            public readonly List<string> Services = new List<string>();
        }

        private static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private static readonly object accountsLock = new object();

        /// <summary>Stand-in only: adds credits to the user's account (a test's own call).</summary>
        public static void GiveCredits(string userId, double credits)
        {
            lock (accountsLock)
            {
                GetAccount(userId).Credits += credits;
            }
        }

        /// <summary>Stand-in only: gives the user's account a service (a test's own call).</summary>
        public static void GiveService(string userId, string serviceType)
        {
            lock (accountsLock)
            {
                Account account = GetAccount(userId);
                if (!account.Services.Contains(serviceType))
                {
                    account.Services.Add(serviceType);
                }
            }
        }

        /// <summary>True if the user's account has the service; serviceTypes lists the services it has.</summary>
        public static bool DoesUserHaveService(string userId, string serviceType, out string accountId, out List<string> serviceTypes)
        {
            lock (accountsLock)
            {
                Account account = GetAccount(userId);
                accountId = AccountIdOf(userId);
                serviceTypes = new List<string>(account.Services);
                return account.Services.Contains(serviceType);
            }
        }

        /// <summary>
        /// Prices a job of numPoints points: ceil(numPoints / 1000 * credits per 1000 points of the quality).
        /// available and totalAvailable are the whole credits in the user's account. True when priced.
        /// </summary>
        public static bool GetJobPriceAndAvailableCredits(string userId, AnalysisQuality quality, int numPoints,
            out int available, out int totalAvailable, out int cost, out string accountId)
        {
            lock (accountsLock)
            {
                Account account = GetAccount(userId);
                cost = Price(quality, numPoints);
                available = (int)Math.Floor(account.Credits);
                totalAvailable = available;
                accountId = AccountIdOf(userId);
                return true;
            }
        }

        /// <summary>The meter gives no free analyses of small models.</summary>
        public static bool IsFreeForSmallModelAnalysis()
        {
            return false;
        }

        /// <summary>
        /// Charges the jobs (numPoints points of the quality) to the user's account when its credits cover
        /// the price; cost is the price, available the credits left. False (nothing charged) otherwise.
        /// </summary>
        public static bool DebitAccount(string userId, AnalysisQuality quality, int numPoints, string[] jobIds,
            out int available, out int cost)
        {
            lock (accountsLock)
            {
                Account account = GetAccount(userId);
                cost = Price(quality, numPoints);
                bool paid = cost <= account.Credits;
                if (paid)
                {
                    account.Credits -= cost;
                }
                available = (int)Math.Floor(account.Credits);
                return paid;
            }
        }

        private static int Price(AnalysisQuality quality, int numPoints)
        {
            return (int)Math.Ceiling(Math.Max(0, numPoints) / 1000.0 * CreditsPerThousandPoints[quality]);
        }

        private static Account GetAccount(string userId)
        {
            string key = userId ?? string.Empty;
            Account account;
            if (!accounts.TryGetValue(key, out account))
            {
                account = new Account();
                accounts.Add(key, account);
            }
            return account;
        }

        private static string AccountIdOf(string userId)
        {
            return "account-" + (userId ?? string.Empty);
        }
    }
}
