/*
 * Tests of the virtual wallet section opened from menu row 3. They cover its saldo and colour, the
 * welcome bonus and assigning it a plate, buying wallet time through the payment page, spending
 * that time on parking, and the purchase form's validations, some results checked on the backend
 * through Api.
 */
using Xamarin.Forms;
using Xunit;

namespace CalmeTro.Tests
{
    public class MonederoTests : Prueba
    {
        /// <summary>
        /// Logs the account in and returns the screen of the wallet section.
        /// </summary>
        string AbrirMonederos(string correo)
        {
            Entrar(correo);
            return Hacer("menu", "row navigationDrawerList 3");
        }

        /// <summary>
        /// Reads the text colour of a named Label on the page now shown, a check the screen text
        /// cannot make.
        /// </summary>
        static Color ColorDe(string nombre) => Xamarin.Forms.Pantalla.PaginaActual.FindByName<Label>(nombre).TextColor;

        [Fact]
        public void MisMonederosMuestraSaldoYBonoYAsignaLaMatriculaAlBono()
        {
            var correo = NuevoUsuario();
            var pantalla = AbrirMonederos(correo);
            Assert.Contains("[lblTituloMonedero] Monedero Virtual En Guadalajara", pantalla);
            Assert.Contains("[lblSaldo] 0\n[lblUnidadesTiempo] Horas", pantalla);
            // A saldo of 0 is red; after a confirmed purchase, the same label turns green.
            Assert.Equal(Color.Red, ColorDe("lblSaldo"));
            Assert.Contains("[lblTituloBono] Bono Bienvenida", pantalla);
            Assert.Contains("[lblMatriculaBono] No asignada", pantalla);
            Assert.Contains("[lblUsado] 0\n[lblUnidadesTiempoUsado] Horas", pantalla);
            Assert.Contains("[lblSaldoBono] 2\n[lblUnidadesTiempoSaldo] Horas", pantalla);

            // The typed plate is upper-cased in the question, and it only reaches the backend
            // after Si.
            Assert.Contains("¿Está seguro de agregar la Matrícula ABC123 a su Bono? | [Si] [No]",
                Hacer("type txtMatriculaBono abc123", "tap btnAsignarMatricula"));
            Assert.Contains("** ALERTA: Aviso | La matrícula ABC123 quedó asignada a su Bono Bienvenida", Hacer("answer Si"));
            pantalla = Hacer("answer Aceptar");
            Assert.Contains("[lblMatriculaBono] ABC123", pantalla);
            // Once the plate is assigned, the assign button is gone from the page.
            Assert.DoesNotContain("btnAsignarMatricula", pantalla);
            Assert.Equal("ABC123", (string)Api("BonosUsuarios/GetInfo", new { Id_usuariof = IdDe(correo) })["ResponseBody"]["Bono"]["Matricula"]);
        }

        [Fact]
        public void ComprarMonederoCalculaElCostoYAbreElPagoQueAlCerrarVuelveAMonederos()
        {
            AbrirMonederos(NuevoUsuario());
            var pantalla = Hacer("tap Comprar Tiempo De Monedero");
            // The purchase form starts on JALISCO and GUADALAJARA, with the user's address already
            // filled in.
            Assert.Contains("[cmbEstado] [JALISCO v]", pantalla);
            Assert.Contains("[cmbMunicipio] [GUADALAJARA v] {GUADALAJARA | ZAPOPAN | SAN PEDRO TLAQUEPAQUE}", pantalla);
            Assert.Contains("[txtEmail] ___ usuario", pantalla);
            Assert.Contains("[lblCostoEstacionamiento] $6.75",       // 45 minutos a $9 la hora
                Hacer("pick cmbMunicipio SAN PEDRO TLAQUEPAQUE", "type txtOtroTiempoEstacionamiento 45"));

            pantalla = Hacer("tap Comprar Ahora");
            // The payment page opens with a reference starting with CT.
            Assert.Contains("==== PagoTarjetaPopUp ====\n[WebPago] (web " + Url + "Pasarela/Pagar?Referencia=CT", pantalla);
            Assert.Contains("¿Está seguro que desea salir? | [Si] [No]", Hacer("tap Cerrar"));
            pantalla = Hacer("answer Si");
            Assert.StartsWith("==== Monederos Vialto ====", pantalla);
            Assert.Contains("[lblSaldo] 0", pantalla);      // sin confirmar el pago, nada cambia
        }

        [Fact]
        public void LaCompraConfirmadaSubeElSaldoYPagaUnEstacionamientoConTiempoDeMonedero()
        {
            var correo = NuevoUsuario();
            AbrirMonederos(correo);
            Hacer("tap Comprar Tiempo De Monedero", "type txtOtroTiempoEstacionamiento 2", "tap Comprar Ahora");
            // ConfirmarPago sits between opening the payment and closing it; the test that skips
            // it sees the saldo stay at 0.
            ConfirmarPago();
            var pantalla = Hacer("tap Cerrar", "answer Si");
            Assert.Contains("[lblSaldo] 2\n[lblUnidadesTiempo] Horas", pantalla);
            Assert.Equal(Color.Green, ColorDe("lblSaldo"));

            // Parking for 2 hours paid with wallet time takes the saldo from 2 to 0, which the
            // backend confirms.
            pantalla = Hacer("menu", "row navigationDrawerList 1", "type txtMatricula xyz789",
                "pick txtTiempoEstacionamiento 2 Horas", "pick cmbFormaPago Tiempo De Monedero", "tap btnEstacionarse");
            Assert.Contains("Estacionamiento activado para el vehículo XYZ789", pantalla);
            Assert.Equal(0, (double)Api("Monederos/getSaldoMonedero", new { Id_usuariof = IdDe(correo) })["ResponseBody"]["SaldoMonedero"]["Saldo"]);
        }

        [Fact]
        public void MonederosRechazaMatriculaVaciaYCompraSinEstadoMunicipioNiTiempo()
        {
            var correo = NuevoUsuario();
            AbrirMonederos(correo);
            Assert.Contains("** ALERTA: Validación | Ingrese su Matrícula en el campo | [Ok]", Hacer("tap btnAsignarMatricula"));
            // Answering No leaves the plate unassigned on the page and an empty Matricula on the
            // backend.
            Assert.Contains("[lblMatriculaBono] No asignada", Hacer("answer Ok", "type txtMatriculaBono abc123", "tap btnAsignarMatricula", "answer No"));
            Assert.Equal("", (string)Api("BonosUsuarios/GetInfo", new { Id_usuariof = IdDe(correo) })["ResponseBody"]["Bono"]["Matricula"]);

            Hacer("tap Comprar Tiempo De Monedero");
            // The purchase checks the time first, and these alerts come with an empty title.
            Assert.Contains("** ALERTA:  | Ingrese el tiempo para la compra de su Monedero | [Aceptar]", Hacer("tap Comprar Ahora"));
            // Picking another estado clears the municipio, so with the time filled in, the
            // municipio check is the one that fails.
            var pantalla = Hacer("answer Aceptar", "pick cmbEstado NUEVO LEON");
            Assert.Contains("[cmbMunicipio] [Seleccionar Municipio v] {MONTERREY | SAN PEDRO GARZA GARCIA}", pantalla);
            Assert.Contains("** ALERTA:  | Seleccione un municipio para comprar monedero | [Aceptar]",
                Hacer("type txtOtroTiempoEstacionamiento 2", "tap Comprar Ahora"));

            // Sin estado solo si el del usuario no está en la lista: ningún gesto deja el selector vacío.
            App.Usuario.Estado = "OTRO";
            // The changed Estado only takes effect because the steps go back and open the purchase
            // page again.
            Hacer("answer Aceptar", "back", "tap Comprar Tiempo De Monedero", "type txtOtroTiempoEstacionamiento 2");
            Assert.Contains("** ALERTA:  | Seleccione un Estado para comprar monedero. | [Aceptar]", Hacer("tap Comprar Ahora"));

            // The municipio's configuration out of reach: buying is refused, not a crash.
            App.Usuario.Municipio = "OTRO";
            Hacer("answer Aceptar", "pick cmbEstado JALISCO");
            // An alert follows the pick made with the backend out of reach and is answered there;
            // the refusal itself appears on the later tap.
            SinServidor("pick cmbMunicipio ZAPOPAN", "answer Aceptar");
            Assert.Contains("** ALERTA:  | No se pudo obtener la configuración del municipio, intentelo mas tarde. | [Aceptar]", Hacer("tap Comprar Ahora"));
        }
    }
}
