/*
 * Shared model and helper types. AppColors is the palette that pages such as Login use as their
 * binding context. Usuario holds the signed-in user, and SaldoTiempo with its two subclasses
 * carries a time balance with its unit. ProgressUtils scales sizes drawn for a fixed design canvas
 * to the real canvas and turns remaining time into an arc angle.
 */
using Xamarin.Forms;

namespace CalmeTro.TypesClasses
{
    public class AppColors
    {
        public Color ColorText { get; } = Color.FromHex("#29438F");
        public Color ColorTextButton { get; } = Color.White;
        public Color ColorBackgroundButton { get; } = Color.FromHex("#FF876C");
        /// <summary>
        /// Taken from App's static colours when each AppColors is built, so a change to those
        /// fields affects only instances created afterwards.
        /// </summary>
        public Color ColorBackgroundWidget { get; } = App.COLOR_FONDO_WIDGET;
        public Color ColorApp { get; } = App.COLOR_APPBAR;
    }

    public class Usuario
    {
        public long Id_usuariof { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string Correo { get; set; }
        public string Password { get; set; }
        public string Estado { get; set; }
        public string Municipio { get; set; }
        public long Id_municipio { get; set; }
    }

    /// <summary>
    /// Saldo de tiempo en la unidad del municipio: "hr" (horas) o minutos.
    /// </summary>
    public abstract class SaldoTiempo
    {
        public decimal Saldo { get; set; }
        public string Unidad { get; set; }

        /// <summary>
        /// Only the exact, case-sensitive text "hr" means hours; any other value, including null or
        /// "HR", reads as minutes.
        /// </summary>
        public string FullPrintableUnidad()
        {
            return Unidad == "hr" ? "Horas" : "Minutos";
        }

        public string ShortPrintableUnidad()
        {
            return Unidad == "hr" ? "Hrs" : "Min";
        }
    }

    public class SaldoMonedero : SaldoTiempo
    {
    }

    public class BonoUsuario : SaldoTiempo
    {
        public long IdBono { get; set; }
        public string NombreBono { get; set; }
        public string Matricula { get; set; }
        public decimal Usado { get; set; }
    }

    /// <summary>
    /// Escala las medidas del indicador de tiempo, pensadas para un lienzo de diseño
    /// de AnchoDiseno x AltoDiseno, al tamaño real del lienzo.
    /// </summary>
    public class ProgressUtils
    {
        private const float AnchoDiseno = 1080;
        private const float AltoDiseno = 1100;
        private const int BarridoTotal = 260;

        /// <summary>
        /// setDevice must be called first; until then both values are 0 and every factored size is
        /// 0.
        /// </summary>
        private int Alto;
        private int Ancho;

        public void setDevice(int height, int width)
        {
            Alto = height;
            Ancho = width;
        }

        public float getFactoredHeight(int valor)
        {
            // valor * Alto is multiplied as integers, then divided as a float by the design
            // height. For example, valor 100 on a canvas 2200 high gives 100 * 2200 / 1100 = 200.
            return valor * Alto / AltoDiseno;
        }

        public float getFactoredWidth(int valor)
        {
            return valor * Ancho / AnchoDiseno;
        }

        public int getSweepAngle(int maximo, int restante)
        {
            if (maximo == 0)
            {
                return 0;
            }
            // A maximo of 0 returns 0 instead of dividing by zero. The multiplication is done in
            // long, and the result is truncated toward zero: maximo 60 and restante 15 give 260 *
            // 15 / 60 = 65 degrees of the 260-degree sweep.
            return (int)((long)BarridoTotal * restante / maximo);
        }
    }
}
