using System;
using System.Linq;
using System.Threading;
using ViewModels;

// Does what the login window does, then places one call:
//   Example.exe <user> <password> <number>
class Program
{
    static int Main(string[] args)
    {
        var locator = new ViewModelLocator();
        var globalProperty = locator.GlobalProperty;
        globalProperty.Username = args[0];
        globalProperty.Password = args[1];

        var communicator = globalProperty.CurrentContext.CommunicatorHandler;
        if (!communicator.CreateServices(null, null) || communicator.Login() == null)
        {
            Console.WriteLine("Login failed");
            return 1;
        }
        globalProperty.CurrentContext.LoadContext(globalProperty.DataContext.Companies.First(), false);
        // The phone model is recognised in the background, as in the program.
        SpinWait.SpinUntil(() => globalProperty.ConnectionToPhone, TimeSpan.FromSeconds(5));

        var phone = globalProperty.SelectedContact.DefaultExtension;
        bool placed = locator.GlobalPhoneControl.MakeCall(args[2]);
        Console.WriteLine($"{globalProperty.SelectedContact.Name} on {phone.Extension} ({phone.PhoneModel}) called {args[2]}: {(placed ? "placed" : "failed")}");
        return placed ? 0 : 1;
    }
}
