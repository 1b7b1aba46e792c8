/*
 * These tests cover the parking page from the user's side: activating a parking with the welcome
 * bonus, the wallet or a card, the validations that stop an incomplete request, the list shown
 * when several parkings are active, offering to save a newly typed plate as a vehicle, and the
 * low-time notification. Each test registers a fresh user through the backend API, sometimes seeds
 * a bonus plate, a vehicle or a card parking through that API, then logs in and drives the phone
 * with text commands. Assertions read the rendered screen text and, where the screen cannot show
 * it, query the backend afterwards.
 */
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace CalmeTro.Tests
{
    public class ParqueoTests : Prueba
    {
        const string Tarjeta = "Tarjeta De Crédito/Débito";

        // A parking paid by card and confirmed by the gateway.
        static void EstacionadoConTarjeta(long id, string placa)
        {
            // setParking answers with the payment reference under
            // ResponseBody[0].Mensaje.Referencia, and the next call hands it to Pagos/Confirmar,
            // so the parking exists without going through the app's screens.
            var r = Api("Users/setParking", new { data = new { Id_usuariof = id, Municipio = "GUADALAJARA", Matricula = placa, TiempoEstacionamiento = "1", FormaPago = Tarjeta } });
            Api("Pagos/Confirmar", new { Referencia = (string)r["ResponseBody"][0]["Mensaje"]["Referencia"] });
        }

        [Fact]
        public void EstacionarseConElBonoDeBienvenida()
        {
            var correo = NuevoUsuario();
            Entrar(correo);
            Assert.Contains("[cmbEstado] [JALISCO v]", Pantalla);
            Assert.Contains("[cmbMunicipio] [GUADALAJARA v]", Pantalla);
            Assert.Contains("{1 Hora | 2 Horas | 3 Horas", Pantalla);
            Assert.Contains("[cmbFormaPago] [Seleccionar Forma De Pago v] {Tiempo De Monedero | " + Tarjeta + " | Bono Bienvenida}", Pantalla);

            // The plate is typed as "abc-123" and the screen shows ABC123, so input is uppercased
            // and the hyphen dropped before it is displayed or used.
            Hacer("type txtMatricula abc-123", "pick txtTiempoEstacionamiento 2 Horas", "pick cmbFormaPago Bono Bienvenida");
            Assert.Contains("[txtMatricula] ___ ABC123 ___", Pantalla);
            // With the $36.00 asserted for 3 hours in the validation test, the two prices give
            // $12.00 per hour in Guadalajara.
            Assert.Contains("[lblCostoEstacionamiento] $24.00", Pantalla);
            Assert.Contains("[lblSaldoMonedero] 2\n[lblUnidadesSaldoMonedero] Hrs", Pantalla);
            Assert.Contains("Desea usar la Matrícula: ABC123 | [Si] [No]", Pantalla);
            // Hacer returns the screen after its last command, so both confirmations must be
            // answered before this alert can be matched.
            Assert.Contains("** ALERTA: Aviso | La matrícula ABC123 quedó asignada a su Bono Bienvenida", Hacer("answer Si", "answer Si"));
            Assert.Contains("** ALERTA: Información | Estacionamiento activado para el vehículo ABC123 hasta las", Hacer("answer Aceptar", "tap btnEstacionarse"));

            Hacer("answer Aceptar", "wait 2");
            Assert.Contains("[lblMatriculaEstacionamiento] Activado para el vehículo ABC123", Pantalla);
            Assert.Contains("[lblMunicipioActivacion] GUADALAJARA", Pantalla);
            // Only the time after "a las" is parsed, with the es-MX culture, for the start label
            // and the end label in that order, so horas[0] is the start and horas[1] the end.
            var horas = Regex.Matches(Pantalla, @"\[lblHora(?:Fin)?Activacion\] .+ a las (.+)").Select(m => DateTime.Parse(m.Groups[1].Value, new System.Globalization.CultureInfo("es-MX"))).ToList();
            // The result is taken modulo 24 because a parking that crosses midnight gives a
            // negative difference; for example, 23:30 to 01:30 is -22 hours, and (-22 + 24) % 24
            // gives 2.
            Assert.Equal(2.0, ((horas[1] - horas[0]).TotalHours + 24) % 24);
            // After a 2 second wait, a 2 hour parking reads 1 hour 59 minutes, but the seconds
            // vary from run to run, so the exact label is captured with a pattern rather than
            // hard-coded.
            var restante = Regex.Match(Pantalla, @"\[lblTiempoRestante\] 01 Hora 59 Minutos \d\d Segundos").Value;
            Assert.NotEqual("", restante);
            Assert.DoesNotContain(restante, Hacer("wait 1"));   // ticks every second
            Assert.DoesNotContain("NOTIFICACIÓN", Pantalla);

            // The gauge: its arc is green at the top while more than half the time is left.
            var png = Path.GetTempFileName();
            Assert.Contains("[canvas] (dibujo 1080x750)", Hacer("snap canvas " + png));
            // The pixel sampled is at x = 540, the horizontal middle of the 1080 pixel wide
            // drawing.
            using (var dibujo = SKBitmap.Decode(png)) Assert.Equal(SKColor.Parse("#05c782"), dibujo.GetPixel(540, 102));

            var bono = Api("BonosUsuarios/GetInfo", new { Id_Usuario = IdDe(correo) })["ResponseBody"]["Bono"];
            // The bonus showed 2 hours before parking, and spending both of them leaves a balance
            // of 0, now tied to the plate that was used.
            Assert.Equal(("ABC123", 0), ((string)bono["Matricula"], (int)bono["Saldo"]));
            // The label object is taken while its page is current, so its text can still be read
            // after navigating away, which the comparison after the 2 second wait depends on.
            var cuentaAtras = Xamarin.Forms.Pantalla.PaginaActual.FindByName<Xamarin.Forms.Label>("lblTiempoRestante");
            Hacer("menu", "row navigationDrawerList 1", "tap btnOtro");   // spent, it is no longer offered
            var alCerrar = cuentaAtras.Text;
            Hacer("wait 2");
            Assert.Equal(alCerrar, cuentaAtras.Text);   // the page left behind no longer ticks
            Assert.Contains("{Tiempo De Monedero | " + Tarjeta + "}\n", Pantalla);
        }

        [Fact]
        public void EstacionarseRechazaLoQueFaltaYElMonederoVacio()
        {
            var correo = NuevoUsuario();
            // The bonus is tied to BON111 before login, so the later attempt with XYZ999 and the
            // bonus is refused for mismatching plates.
            Api("BonosUsuarios/SetMatricula", new { Id_Usuario = IdDe(correo), Matricula = "BON111" });
            Entrar(correo);
            // What the phone kept of a parking in a place the server no longer lists: nothing is selected.
            Xamarin.Forms.Application.Current.Properties["LastEstadoParking"] = "COLIMA";
            Xamarin.Forms.Application.Current.Properties["LastMunicipioParking"] = "COLIMA";
            // The stored state and municipality are written after login and before the page is
            // reopened from the menu, so the reopened page is the one that reads them.
            Hacer("menu", "row navigationDrawerList 1");

            // The helper appends the tap on the button to the given commands, asserts the error
            // alert, then dismisses it so the next step starts from the form. Each call fills in
            // one more field than the previous one, which means each expected message is the next
            // check the page makes, in this order: state, municipality, plate, payment method,
            // time, manual time, and a time of zero.
            void Rechazo(string mensaje, params string[] ordenes)
            {
                Assert.Contains("** ALERTA: Error | " + mensaje, Hacer(ordenes.Append("tap btnEstacionarse").ToArray()));
                Hacer("answer Aceptar");
            }
            Rechazo("Para continuar seleccione el Estado");
            Rechazo("Seleccione un Municipio", "pick cmbEstado NUEVO LEON");
            Assert.Contains("[Seleccionar Municipio v] {MONTERREY | SAN PEDRO GARZA GARCIA}", Pantalla);
            // Changing the state replaces the municipality list with that state's list, rather
            // than adding to it.
            Assert.Contains("[Seleccionar Municipio v] {GUADALAJARA | ZAPOPAN | SAN PEDRO TLAQUEPAQUE}", Hacer("pick cmbEstado JALISCO"));
            Rechazo("Ingrese una matrícula para activar estacionamiento.", "pick cmbMunicipio GUADALAJARA");
            Rechazo("Seleccione cómo se realizará su pago", "type txtMatricula xyz999");
            Rechazo("Seleccione cuánto tiempo estará estacionado", "pick cmbFormaPago Tiempo De Monedero");
            Assert.Contains("[lblSaldoMonedero] 0\n[lblUnidadesSaldoMonedero] Hrs", Pantalla);
            Rechazo("Indique cuánto tiempo estará estacionado", "tap btnTiempoManual");
            Rechazo("El tiempo de estacionamiento debe ser un valor mayor que cero", "type txtOtroTiempoEstacionamiento 0");

            Assert.Contains("[lblCostoEstacionamiento] $36.00", Hacer("type txtOtroTiempoEstacionamiento 3"));
            // Three hours are requested against a wallet showing 0, and this alert has an empty
            // title.
            Assert.Contains("** ALERTA:  | Saldo insuficiente en su monedero: tiene 0 horas en GUADALAJARA", Hacer("tap btnEstacionarse"));
            const string otraPlaca = "** ALERTA: Aviso Bono | La Matrícula seleccionada no corresponde a la Matrícula seleccionada para Bono";
            Assert.Contains(otraPlaca, Hacer("answer Aceptar", "pick cmbFormaPago Bono Bienvenida"));
            Assert.Contains(otraPlaca, Hacer("answer Aceptar", "tap btnEstacionarse"));
            // None of the rejected attempts created a parking at the backend.
            Assert.Equal("No tiene estacionamientos activos", (string)Api("Users/checkParking", new { Id_usuariof = IdDe(correo) })["Error"]);
        }

        [Fact]
        public void ConTarjetaAbreLaPasarelaYAlCerrarlaRevisaElEstacionamiento()
        {
            Entrar(NuevoUsuario());
            Hacer("type txtMatricula car456", "pick txtTiempoEstacionamiento 1 Hora", "pick cmbFormaPago " + Tarjeta);
            Assert.Contains("[btnEstacionarse] (Pagar Estacionamiento)", Pantalla);
            Assert.Contains("---- ventana emergente ----", Hacer("tap btnEstacionarse"));
            // The gateway page URL carries the payment reference, which begins with CT;
            // ConfirmarPago reads that reference from this screen text.
            Assert.Contains("[WebPago] (web " + Url + "Pasarela/Pagar?Referencia=CT", Pantalla);
            ConfirmarPago();
            Assert.Contains("** ALERTA:  | ¿Está seguro que desea salir? | [Si] [No]", Hacer("tap btnCerrar"));
            // Once the popup closes, the main page shows the card parking as active, because the
            // payment was confirmed before closing.
            Assert.DoesNotContain("ventana emergente", Hacer("answer Si"));
            Assert.Contains("[lblMatriculaEstacionamiento] Activado para el vehículo CAR456", Pantalla);
        }

        [Fact]
        public void DosEstacionamientosSeListanYElTocadoSeMuestra()
        {
            var correo = NuevoUsuario();
            EstacionadoConTarjeta(IdDe(correo), "AAA111");
            EstacionadoConTarjeta(IdDe(correo), "BBB222");
            Entrar(correo);
            // Two active parkings are shown as a list, and the single-parking detail stays hidden
            // until a row is tapped.
            Assert.Contains("[EstacionamientosList] lista de 2:", Pantalla);
            // BBB222 was created second, so it is row 2.
            Assert.Matches(@"2\. Activado para la Matrícula: BBB222 Inicio: \d\d/\d\d/\d{4} a las .+ Finaliza: ", Pantalla);
            Assert.DoesNotContain("[lblMatriculaEstacionamiento]", Pantalla);
            Assert.Contains("[lblMatriculaEstacionamiento] Activado para el vehículo BBB222", Hacer("row EstacionamientosList 2"));
        }

        [Fact]
        public void LaMatriculaNuevaSeOfreceGuardarEnMisVehiculos()
        {
            var correo = NuevoUsuario();
            Api("Vehiculo/setVehiculo", new { Id_Usuario = IdDe(correo), Matricula = "ABC123", Marca = "NISSAN", Modelo = "TSURU", Color = "ROJO" });
            Entrar(correo);
            Assert.Contains("[cmbVehiculo] [Seleccionar Vehículo v] {ABC123 ~ TSURU}", Pantalla);
            Assert.Contains("[txtMatricula] ___ ABC123 ___", Hacer("pick cmbVehiculo ABC123 ~ TSURU"));
            // The save switch is not shown while the plate belongs to a vehicle that is already
            // saved.
            Assert.DoesNotContain("swthGuardarVehiculo", Pantalla);

            Assert.Contains("** ALERTA: Acción Requerida | ¿Desea agregar la información", Hacer("type txtMatricula jal 77-b", "toggle swthGuardarVehiculo"));
            Assert.Contains("[lblMatricula] JAL77B", Hacer("answer Ahora"));
            Hacer("type txtMarca MAZDA", "type txtModelo CX3", "type txtColor AZUL", "tap btnGuardar");
            Assert.Contains("** ALERTA: Información | Vehículo Guardado", Pantalla);
            Assert.DoesNotContain("ventana emergente", Hacer("answer Aceptar"));

            // The switch is toggled twice before answering, and answering "Más Tarde" still saves
            // the vehicle, with only its plate.
            Hacer("type txtMatricula otr22", "toggle swthGuardarVehiculo", "toggle swthGuardarVehiculo", "answer Más Tarde");
            Assert.Contains("** ALERTA: Información | Vehículo Guardado", Pantalla);
            var vehiculos = Api("Vehiculo/getVehiculos", new { Id_Usuario = IdDe(correo) })["ResponseBody"]
                .Select(v => $"{v["Matricula"]} {v["Marca"]} {v["Modelo"]} {v["Color"]}".Trim());
            Assert.Equal(new[] { "ABC123 NISSAN TSURU ROJO", "JAL77B MAZDA CX3 AZUL", "OTR22" }, vehiculos);
        }

        [Fact]
        public void ConPocoTiempoLlegaLaNotificacion()
        {
            // In this municipality, parking time is offered in minutes, with 15 to 120 minute
            // options, instead of hours.
            var correo = NuevoUsuario("JALISCO", "SAN PEDRO TLAQUEPAQUE");
            Api("BonosUsuarios/SetMatricula", new { Id_Usuario = IdDe(correo), Matricula = "JKL987" });
            Entrar(correo);
            Hacer("type txtMatricula JKL987", "pick txtTiempoEstacionamiento 30 Minutos", "pick cmbFormaPago Bono Bienvenida");
            Assert.Contains("{15 Minutos | 30 Minutos | 45 Minutos | 60 Minutos | 120 Minutos}", Pantalla);
            Assert.Contains("[lblCostoEstacionamiento] $4.50", Pantalla);
            Hacer("tap btnEstacionarse", "answer Aceptar", "wait 2");
            // The parking is 30 minutes long, so the notification reports 29 minutes left after
            // the 2 second wait.
            Assert.Contains("!! NOTIFICACIÓN: Tiempo de estacionamiento | Le quedan 29 minutos de estacionamiento", Pantalla);
            Assert.DoesNotContain("NOTIFICACIÓN", Hacer("wait 1"));   // once per parking
        }
    }
}
