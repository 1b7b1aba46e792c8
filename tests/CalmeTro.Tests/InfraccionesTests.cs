/*
 * Infraction tests that give a new user the plate JAL1234 through the backend, log in and open the
 * Infracciones section. They then check the list by estado, municipio and filter, the detail page,
 * card payment, and the alerts shown when the backend is out of reach.
 */
using Xunit;

namespace CalmeTro.Tests
{
    // The infractions of the user's plates (JAL1234 has 3 in GUADALAJARA, one paid, and 1 in ZAPOPAN).
    public class InfraccionesTests : Prueba
    {
        /// <summary>
        /// Registers the plate before Entrar, so the section opened afterwards already finds it;
        /// returns the address for IdDe.
        /// </summary>
        string EntrarConJal1234()
        {
            var correo = NuevoUsuario();
            Api("Vehiculo/setVehiculo", new { Id_usuariof = IdDe(correo), Matricula = "JAL1234", Marca = "NISSAN", Modelo = "VERSA", Color = "GRIS" });
            Entrar(correo);
            Hacer("menu", "row navigationDrawerList 4");
            return correo;
        }

        [Fact]
        public void ConsultarListaLasInfraccionesDeSusPlacasEnSuMunicipio()
        {
            EntrarConJal1234();
            // The selectors come up on JALISCO and GUADALAJARA without any pick.
            Assert.Contains("[cmbEstado] [JALISCO v] {JALISCO | NUEVO LEON | QUERETARO}", Pantalla);
            Assert.Contains("[cmbMunicipio] [GUADALAJARA v] {GUADALAJARA | ZAPOPAN | SAN PEDRO TLAQUEPAQUE}", Pantalla);
            Hacer("tap Consultar");
            Assert.Contains("[lblTituloInfracciones] Todas Las Infracciones", Pantalla);
            // The default filter lists all three Guadalajara infractions, the paid one included,
            // oldest first.
            Assert.Contains("[InfraccionesListView] lista de 3:\n  1. JAL1234 / 2026-09-14 09:42\n  2. JAL1234 / 2026-10-03 17:15\n  3. JAL1234 / 2026-11-21 12:05", Pantalla);
        }

        [Fact]
        public void ElDetalleMuestraLaInfraccionYPagaLaPendienteConTarjeta()
        {
            var id = IdDe(EntrarConJal1234());
            // Row 1 is the paid infraction, so its detail offers no Pagar button.
            Hacer("tap Consultar", "row InfraccionesListView 1");
            Assert.Contains("[lblFolio] GDL-2026-018734", Pantalla);
            Assert.Contains("[lblPagadaInfraccion] Pagada", Pantalla);
            Assert.DoesNotContain("(Pagar)", Pantalla);

            Hacer("back", "row InfraccionesListView 2");
            foreach (var dato in new[] { "[lblMatricula] JAL1234", "[lblMarca] NISSAN", "[lblModelo] VERSA", "[lblColor] GRIS", "[lblFolio] GDL-2026-021907",
                "[lblMunicipio] GUADALAJARA", "[lblFechaInfraccion] 2026-10-03 17:15", "[lblDescripcionInfraccion] No pagar el estacionamiento en vía pública (parquímetro)",
                "[lblPagadaInfraccion] No Pagada", "[imgInfraccion] (imagen https://fotoinfracciones.example/gdl/2026/GDL-2026-021907.jpg)", "[btnPagarInfraccion] (Pagar)" })
                Assert.Contains(dato, Pantalla);

            Hacer("tap Pagar");
            // Pagar opens the payment page for infraction 401448 with the user's id appended; the
            // test then confirms the payment on the backend itself.
            Assert.Contains($"[WebPago] (web {Url}Pasarela/Pagar?Id=401448&Tipo=2&Origen=0&UsuarioId={id})", Pantalla);
            Assert.Equal("", (string)Api("Pagos/Confirmar", new { IdInfraccion = 401448 })["Error"]);
            // Closing asks for confirmation; after Si, the detail is back with no popup and no
            // error left.
            Hacer("tap Cerrar", "answer Si");
            Assert.StartsWith("==== Detalle De Infracción ====", Pantalla);
            Assert.DoesNotContain("ventana emergente", Pantalla);
            Assert.DoesNotContain("!! ERROR", Pantalla);

            // The image out of reach: the error shows on the phone's main thread.
            SinServidor("back", "row InfraccionesListView 3");
            Assert.Contains("** ALERTA: Error | Ocurrió un error interno en su aplicación, comunicarse con el área técnica para su solución.", Pantalla);
        }

        [Fact]
        public void ElFiltroElMunicipioSinInfraccionesYLosDatosQueFaltan()
        {
            EntrarConJal1234();
            // Each filter retitles the list and keeps only its own dates: 09-14 is the paid one,
            // 11-21 the pending one.
            Hacer("pick cmbFiltro Pagadas", "tap Consultar");
            Assert.Contains("[lblTituloInfracciones] Infracciones Pagadas", Pantalla);
            Assert.Contains("2026-09-14 09:42", Pantalla);
            Assert.DoesNotContain("2026-11-21 12:05", Pantalla);

            Hacer("pick cmbFiltro Pendientes de pago", "tap Consultar");
            Assert.Contains("[lblTituloInfracciones] Infracciones Pendientes de pago", Pantalla);
            Assert.Contains("2026-11-21 12:05", Pantalla);
            Assert.DoesNotContain("2026-09-14 09:42", Pantalla);

            Hacer("pick cmbMunicipio ZAPOPAN", "tap Consultar");
            Assert.Contains("[InfraccionesListView] lista de 1:\n  1. JAL1234 / 2026-08-30 08:20", Pantalla);

            // A municipio with no infractions gives an empty list plus an information alert.
            Hacer("pick cmbMunicipio SAN PEDRO TLAQUEPAQUE", "tap Consultar");
            Assert.Contains("[InfraccionesListView] lista de 0:", Pantalla);
            Assert.Contains("** ALERTA: Información | No se encontraron infracciones | [Aceptar]", Pantalla);

            // With the backend out of reach no estado loads, and consulting is refused.
            Hacer("answer Aceptar", "menu", "row navigationDrawerList 5");
            SinServidor("menu", "row navigationDrawerList 4", "tap Consultar");
            Assert.Contains("[cmbEstado] [Seleccionar Estado v] {}", Pantalla);
            Assert.Contains("** ALERTA: Error | Para consultar infracciones seleccione el Estado | [Aceptar]", Pantalla);
        }
    }
}
