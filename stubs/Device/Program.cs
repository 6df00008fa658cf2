// Stand-in for the phone: a console that starts the app and takes the user's taps, one command a line.
using System.Reflection;
using Android;

string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

Phone.DataDir = Path.GetFullPath(Option("--data") ?? "phone/data");
Phone.StorageDir = Path.GetFullPath(Option("--storage") ?? "phone/storage");
Phone.SdCardDir = Option("--sdcard") is string sd ? Path.GetFullPath(sd) : null;
Phone.UsbDir = Option("--usb") is string usb ? Path.GetFullPath(usb) : null;
Phone.AndroidVersion = int.Parse(Option("--android") ?? "13");
Directory.CreateDirectory(Phone.DataDir);
Directory.CreateDirectory(Phone.StorageDir);

Phone.Start(Assembly.Load("DCAndroidPort"));
Console.WriteLine(Phone.Screen());

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    Console.WriteLine(Phone.Command(line));
}
Phone.Stop();
