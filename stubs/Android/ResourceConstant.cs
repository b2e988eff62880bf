// Stand-in for Mono.Android: the resource constants that the Android build generates from
// src/Resources. Here they are held by hand, one per resource, matching the files by name.
namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
        public class Id
        {
            public const int buttonBeleg = 0x7f080000;
            public const int buttonStatistik = 0x7f080001;
            public const int datePicker = 0x7f080002;
            public const int IPTextView = 0x7f080003;
            public const int passwordEditText = 0x7f080004;
            public const int submitButton = 0x7f080005;
        }

        public class Layout
        {
            public const int activity_main = 0x7f0b0000;
            public const int activity_password = 0x7f0b0001;
        }

        public class String
        {
            public const int app_name = 0x7f100000;
        }
    }
}
