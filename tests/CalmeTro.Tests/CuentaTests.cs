using Xunit;

namespace CalmeTro.Tests
{
    public class CuentaTests : Prueba
    {
        [Fact]
        public void ElLanzadorAbreRegistroConstruidoDeSuXaml()
        {
            var pantalla = Telefono.Encender();
            Assert.IsType<CalmeTro.Droid.MainActivity>(Android.App.Activity.Current);
            Assert.StartsWith("==== Registro ====", pantalla);
            Assert.Contains("[txtPassword2] ___ <Confirmar contraseña> ___", pantalla);
            Assert.Contains("[btnRegistro] (Registrarse) (desactivado)", pantalla);
        }

        [Fact]
        public void RegistroListaLosEstadosDelServidorYLosMunicipiosDelElegido()
        {
            Assert.Contains("[cmbEstado] [Seleccionar Estado v] {JALISCO | NUEVO LEON | QUERETARO}", Telefono.Encender());
            Assert.Contains("{MONTERREY | SAN PEDRO GARZA GARCIA}", Hacer("pick cmbEstado NUEVO LEON"));
        }
    }
}
