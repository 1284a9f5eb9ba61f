// Stands in for the platform's services: the app store's billing and the cloud save.
using System;
using UnityEngine;

namespace Platform
{
    public static class Billing
    {
        // Purchases answer unpaid; only a test's own code sets this to make them answer paid.
        public static bool AnswerPaid;

        public static void Purchase(string productId, Action<string, bool> onResult)
        {
            Debug.Log("Billing.Purchase(" + productId + ") paid: " + AnswerPaid);
            onResult(productId, AnswerPaid);
        }
    }

    public static class SavedGames
    {
        public static string Description { get; private set; }
        public static byte[] Data { get; private set; }

        public static void Save(string description, byte[] data)
        {
            Description = description;
            Data = data;
            Debug.Log("SavedGames.Save(" + description + "): " + data?.Length + " bytes");
        }
    }
}
