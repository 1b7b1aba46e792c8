// The phone stand-in's start: launches the app, then reads one command a line and prints the screen.
using CalmeTro.Phone;

var telefono = new Telefono();
Console.Write(telefono.Encender());
string linea;
while ((linea = Console.ReadLine()) != null && linea.Trim() != "quit")
{
    if (linea.Trim().Length == 0 || linea.TrimStart().StartsWith("#")) continue;
    Console.WriteLine("> " + linea.Trim());
    Console.Write(telefono.Ejecutar(linea));
}
