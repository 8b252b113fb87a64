#if __ANDROID__
using Android.OS; 
#endif
#if __IOS__
using Foundation;
using System;
using UIKit;
#endif

namespace PriraLix.MobileErp.Models {
    public static class SNS {
        public static string PreferenceKey = "awsEndpointArn";
    }

    public static class SNSMessageExtentions {

        const string SyncMsgTitle = "_CLOUDSYNC_";

        public static void SetIsSyncNotification(this SNSMessage value) {
            SetMessageType(value, SyncMsgTitle);
        }
        public static bool IsSyncNotification(this SNSMessage value) {
            return IsMessageType(value, SyncMsgTitle);
        }
        public static void SetIsBlockerNotification(this SNSMessage value) {
            SetMessageType(value, "BLOCK");
        }
        public static bool IsBlockerNotification(this SNSMessage value) {
            return IsMessageType(value, "BLOCK");
        }
        static void SetMessageType(this SNSMessage value, string messageType) {
            if (value != null) {
                value.PageName = value.Key = messageType;
            }
        }
        static bool IsMessageType(this SNSMessage value, string messageType) {
            if (messageType == null)
                return false;
            return messageType.Equals(value.PageName) && messageType.Equals(value.Key);
        }

    }
}
