// The stand-in phone's console: starts the app with its data in the folder given (device-data/ by
// default), prints the screen, then runs one command a line from standard input.
using System.Globalization;
using Device;

var phone = new Phone(args.Length > 0 ? args[0] : "device-data");
Console.WriteLine(phone.Screen());
while (Console.ReadLine() is { } line)
{
    var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0)
        continue;
    var rest = parts.Length > 1 ? parts[1] : "";
    var numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    float Number(int i) => float.Parse(numbers[i], CultureInfo.InvariantCulture);
    try
    {
        switch (parts[0])
        {
            case "screen":
                Console.WriteLine(phone.Screen());
                continue;
            case "tap":
                phone.Tap(rest);
                break;
            case "toggle":
                phone.Toggle(rest);
                break;
            case "type":
                var typed = rest.Split(" = ", 2);
                phone.Type(typed[0], typed.Length > 1 ? typed[1] : "");
                break;
            case "menu":
                phone.Menu(rest);
                break;
            case "steps":
                phone.Steps((int)Number(0));
                break;
            case "move":
                phone.Move(Number(0), Number(1), Number(2), numbers.Length > 3 ? (int)Number(3) : 1);
                break;
            case "status":
                Console.WriteLine(phone.Status());
                continue;
            case "fire":
                phone.Fire(rest);
                break;
            case "boot":
                Console.WriteLine("received by: " + string.Join(", ", phone.Boot()));
                break;
            case "scan":
                Console.WriteLine($"codes found: {phone.Scan(rest)}");
                break;
            case "draw":
                foreach (var file in phone.Draw(rest.Length > 0 ? rest : "."))
                    Console.WriteLine(file);
                break;
            case "quit":
                phone.Dispose();
                return;
            default:
                Console.WriteLine($"unknown command: {parts[0]}");
                continue;
        }
        Console.WriteLine("ok");
    }
    catch (Exception ex) when (ex is InvalidOperationException or FormatException or IndexOutOfRangeException or TimeoutException)
    {
        Console.WriteLine($"error: {ex.Message}");
    }
}
phone.Dispose();
