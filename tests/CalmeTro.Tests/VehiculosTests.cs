/*
 * These tests cover the vehicles screen opened from the menu: listing, adding, showing details,
 * editing and deleting a user's vehicles. Each test starts from AbrirVehiculos, which seeds one
 * vehicle at the backend and logs in. The tests then drive the screens and compare what is shown
 * with what VehiculosDe reads back from the backend.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalmeTro.Tests
{
    public class VehiculosTests : Prueba
    {
        // A user with one vehicle kept at the backend, logged in, on Vehículos opened from the menu.
        long AbrirVehiculos()
        {
            var correo = NuevoUsuario();
            var id = IdDe(correo);
            Api("Vehiculo/setVehiculo", new { DatosVehiculo = new { id_usuariof = id, Matricula = "AAA111", Marca = "FORD", Modelo = "FIESTA", Color = "GRIS" } });
            Entrar(correo);
            // Row 5 of the navigation drawer is the entry the tests use to reach the vehicle
            // management screen.
            Hacer("menu", "row navigationDrawerList 5");
            return id;
        }

        /// <summary>
        /// The tests index the returned array by position, expecting the seeded vehicle at index 0
        /// and vehicles added later after it.
        /// </summary>
        static JArray VehiculosDe(long id) => (JArray)Api("Vehiculo/getVehiculos", new { Id_usuariof = id })["ResponseBody"];

        [Fact]
        public void VehiculosListaYGuardaUnoNuevoYAbreSuDetalle()
        {
            var id = AbrirVehiculos();
            Assert.StartsWith("==== Gestión de Vehículos ====", Pantalla);
            Assert.Contains("[VehiculosList] lista de 1:\n  1. AAA111 / FORD", Pantalla);

            Hacer("tap Agregar Vehículo");
            // Lowercase input is shown in uppercase, and the brand, model and colour typed in
            // lowercase are later stored in uppercase as well.
            Assert.Contains("[txtMatricula] ___ ABC123 ___", Hacer("type txtMatricula abc123"));
            Hacer("type txtMarca nissan", "type txtModelo tsuru", "type txtColor rojo", "tap Guardar Vehículo");
            Assert.Contains("** ALERTA: Información | Vehículo Guardado | [Aceptar]", Pantalla);
            Assert.Contains("  2. ABC123 / NISSAN", Hacer("answer Aceptar"));
            var guardado = VehiculosDe(id)[1];
            Assert.Equal(("ABC123", "NISSAN", "TSURU", "ROJO"), ((string)guardado["Matricula"], (string)guardado["Marca"], (string)guardado["Modelo"], (string)guardado["Color"]));

            // Tapping row 2 of the list opens the detail page of the vehicle just added.
            Hacer("row VehiculosList 2");
            Assert.StartsWith("==== Vehículo ABC123 ====", Pantalla);
            Assert.Contains("[lblMatricula] ABC123\nMarca:\n[lblMarca] NISSAN\nModelo:\n[lblModelo] TSURU\nColor:\n[lblColor] ROJO", Pantalla);
        }

        [Fact]
        public void VehiculosRechazaLaMatriculaVaciaYLaRepetida()
        {
            var id = AbrirVehiculos();
            Hacer("tap Agregar Vehículo", "tap Guardar Vehículo");
            Assert.Contains("** ALERTA: Error | La Matrícula o Placa del Vehículo es requerida | [Aceptar]", Pantalla);
            // The duplicate is typed in lowercase and still matches the stored AAA111, because the
            // plate is uppercased before it is compared.
            Hacer("answer Aceptar", "type txtMatricula aaa111", "tap Guardar Vehículo");
            Assert.Contains("** ALERTA: Error | La matrícula AAA111 ya está en sus vehículos | [Aceptar]", Pantalla);
            // A single vehicle at the backend shows that neither rejected attempt was saved.
            Assert.Single(VehiculosDe(id));
        }

        [Fact]
        public void VehiculoDetailModificaYEliminaTrasConfirmar()
        {
            var id = AbrirVehiculos();
            // The edit form opens filled in with the stored values.
            Hacer("row VehiculosList 1", "tap Modificar Vehículo");
            Assert.Contains("[txtMarca] ___ FORD ___\nModelo:\n[txtModelo] ___ FIESTA ___\nColor:\n[txtColor] ___ GRIS ___", Pantalla);
            Hacer("type txtMarca seat", "type txtModelo ibiza", "type txtColor azul", "tap Guardar Vehículo");
            Assert.Contains("** ALERTA: Información | Vehículo actualizado correctamente | [Aceptar]", Pantalla);
            Assert.Contains("[VehiculosList] lista de 1:\n  1. AAA111 / SEAT", Hacer("answer Aceptar"));
            Assert.Equal("IBIZA AZUL", VehiculosDe(id)[0]["Modelo"] + " " + VehiculosDe(id)[0]["Color"]);

            Hacer("row VehiculosList 1", "tap Eliminar Vehículo");
            Assert.Contains("** ALERTA: Advertencia | ¿Eliminar Vehículo con Matrícula AAA111? | [Eliminar] [Cancelar]", Pantalla);
            // Cancelling returns to the same vehicle's detail page, so the tap on the delete
            // button below is made from that page.
            Assert.StartsWith("==== Vehículo AAA111 ====", Hacer("answer Cancelar"));
            Assert.Single(VehiculosDe(id));
            Hacer("tap Eliminar Vehículo", "answer Eliminar");
            Assert.Contains("** ALERTA: Información | Vehículo AAA111 eliminado correctamente | [Aceptar]", Pantalla);
            Assert.Contains("[VehiculosList] lista de 0:", Hacer("answer Aceptar"));
            Assert.Empty(VehiculosDe(id));
        }
    }
}
