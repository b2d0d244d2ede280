// Stand-in for Foundation's NSUserActivity, NSDate and NSError.
namespace Foundation
{
    public class NSUserActivity : NSObject
    {
        public NSUserActivity(string activityType)
        {
            ActivityType = activityType;
        }

        public string ActivityType { get; }

        public NSDictionary UserInfo { get; set; }
    }

    public class NSDate : NSObject
    {
        public static NSDate DistantFuture { get; } = new NSDate { Value = DateTime.MaxValue };

        public DateTime Value { get; private set; }
    }

    public class NSError : NSObject
    {
        public string LocalizedDescription { get; set; }

        public string LocalizedFailureReason { get; set; }
    }
}
