// Stand-in for CalmeTro's backend (the real one cannot be had here): what it keeps in memory.
namespace CalmeTro.Server
{
    public class EstadoMx { public int Id; public string Nombre; }

    public class Municipio
    {
        public int Id, IdEstado;
        public string Nombre, Unidad, TipoMedida;   // Unidad "hr" or "min"
        public double CostoHr;                      // price of one hour, whatever the unit
        public double EnHoras(double tiempo) => Unidad == "min" ? tiempo / 60.0 : tiempo;
    }

    public class Usuario
    {
        public long Id;
        public string Nombre, Apellido, Correo, Password, Estado, IdDispositivo;
        public Municipio Municipio;
    }

    public class Vehiculo { public long Id, UsuarioId; public string Matricula, Marca, Modelo, Color; }

    public class Bono
    {
        public long Id, UsuarioId;
        public Municipio Municipio;
        public string Nombre = "Bono Bienvenida", Matricula = "";
        public double Saldo, Usado;                 // in the municipio's unit
    }

    public class Estacionamiento
    {
        public long UsuarioId;
        public string Matricula;
        public Municipio Municipio;
        public DateTime Inicio, Fin;
        public double Horas;
    }

    public class Infraccion
    {
        public long Id;
        public int Tipo;
        public string Folio, Fecha, Matricula, Marca, Modelo, Color, Descripcion, Imagen;
        public double Monto;
        public Municipio Municipio;
        public bool Pagada;
    }
}
