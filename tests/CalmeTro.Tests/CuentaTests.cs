/*
 * Account tests that drive the app with text commands through Hacer and read each screen as text.
 * The assertions expect a title line, controls as [name] with their text, a (desactivado) flag,
 * and alerts as "** ALERTA: title | message |". They cover registration with the server's estados
 * and municipios, login, the side menu, profile edits and account deletion, some results checked
 * on the backend through Api. The assertions expect the account from NuevoUsuario to exist
 * already, named ANA LOPEZ with password clave1.
 */
using Xunit;
using Propiedades = Xamarin.Forms.Application;

namespace CalmeTro.Tests
{
    public class CuentaTests : Prueba
    {
        /// <summary>
        /// Formats an alert titled Error as the screen shows it, e.g. Error("Ingrese El Nombre")
        /// gives "** ALERTA: Error | Ingrese El Nombre |". The closing bar makes the match fail if
        /// the message is only the start of a longer one.
        /// </summary>
        static string Error(string mensaje) => "** ALERTA: Error | " + mensaje + " |";

        [Fact]
        public void ElLanzadorAbreRegistroConstruidoDeSuXaml()
        {
            var pantalla = Telefono.Encender();
            Assert.IsType<CalmeTro.Droid.MainActivity>(Android.App.Activity.Current);
            Assert.StartsWith("==== Registro ====", pantalla);
            Assert.Contains("[txtPassword2] ___ <Confirmar contraseña> ___", pantalla);
            // The register button starts disabled; the other tests submit with enter in
            // txtPassword2 rather than tapping it.
            Assert.Contains("[btnRegistro] (Registrarse) (desactivado)", pantalla);
        }

        [Fact]
        public void RegistroListaLosEstadosDelServidorYLosMunicipiosDelElegido()
        {
            Assert.Contains("[cmbEstado] [Seleccionar Estado v] {JALISCO | NUEVO LEON | QUERETARO}", Telefono.Encender());
            // Picking an estado loads only its municipios, here two for NUEVO LEON.
            Assert.Contains("{MONTERREY | SAN PEDRO GARZA GARCIA}", Hacer("pick cmbEstado NUEVO LEON"));
        }

        [Fact]
        public void RegistrarGuardaAlUsuarioConSuBonoYLlevaALogin()
        {
            Telefono.Encender();
            // Names are typed in lower case, yet the alert greets ROSA, so the app upper-cases
            // them before saving.
            Hacer("pick cmbEstado JALISCO", "pick cmbMunicipio ZAPOPAN", "type txtNombre rosa", "type txtApellidos diaz",
                "type txtEmail rosa@correo.mx", "type txtPassword secreta", "type txtPassword2 secreta", "enter txtPassword2");
            Assert.Contains("** ALERTA: Información | Registro exitoso. Bienvenido(a) ROSA, ya puede iniciar sesión.", Pantalla);
            Assert.StartsWith("==== Iniciar Sesión ====", Hacer("answer Aceptar"));
            Assert.Contains("[txtEmail] ___ rosa@correo.mx ___", Pantalla);   // Login reads Properties["MainUserEmail"]
            Assert.Equal(1, Propiedades.Current.Properties["Registered"]);
            // Registration leaves Registered at 1. The welcome bonus, read back from the backend
            // by the new user's id, shows that the server created it with a saldo of 2.
            var bono = Api("BonosUsuarios/GetInfo", new { Id_Usuario = IdDe("rosa@correo.mx", "secreta") })["ResponseBody"]["Bono"];
            Assert.Equal("Bono Bienvenida 2", bono["NombreBono"] + " " + bono["Saldo"]);
        }

        [Fact]
        public void RegistroRechazaDatosFaltantesClavesDistintasYCorreoRegistrado()
        {
            Telefono.Encender();
            Hacer("type txtNombre rosa", "type txtEmail " + NuevoUsuario(), "type txtPassword abc", "type txtPassword2 abc", "enter txtPassword2");
            Assert.Contains(Error("Seleccione Un Estado"), Pantalla);
            // Changing the estado after a municipio was chosen resets the municipio selector to
            // its placeholder with the new estado's list, so submitting fails on the municipio.
            Hacer("answer Aceptar", "pick cmbEstado JALISCO", "pick cmbMunicipio ZAPOPAN", "pick cmbEstado QUERETARO", "enter txtPassword2");
            Assert.Contains("[cmbMunicipio] [Seleccionar Municipio v] {QUERETARO | SAN JUAN DEL RIO}", Pantalla);
            Assert.Contains(Error("Seleccione Un Municipio"), Pantalla);
            Hacer("answer Aceptar", "pick cmbMunicipio QUERETARO", "type txtNombre", "enter txtPassword2");
            Assert.Contains(Error("El Campo Nombre Es Requerido"), Pantalla);
            // The mismatch is reported as soon as txtPassword2 differs, before any submit;
            // submitting afterwards gives the same message as an Error alert.
            Assert.Contains("Las Contraseñas No Coinciden", Hacer("answer Aceptar", "type txtNombre rosa", "type txtPassword2 abd"));
            Assert.Contains(Error("Las Contraseñas No Coinciden"), Hacer("answer Aceptar", "enter txtPassword2"));
            // With every field valid, the only refusal left is the server's: the address from
            // NuevoUsuario is already registered, and the page stays on Registro.
            Hacer("answer Aceptar", "type txtPassword2 abc", "enter txtPassword2");
            Assert.Matches(@"\*\* ALERTA: Error \| El correo usuario\d+@correo.mx ya está registrado intentelo nuevamente \|", Pantalla);
            Assert.StartsWith("==== Registro ====", Hacer("answer Aceptar"));
        }

        [Fact]
        public void EntrarLlevaAlMenuConElNombreDelUsuarioYEstacionarse()
        {
            Assert.StartsWith("==== Estacionarse ====", Entrar(NuevoUsuario()));
            Assert.Contains("[lblTituloMenu] ParkApp - ANA LOPEZ", Hacer("menu"));
        }

        [Fact]
        public void LoginRechazaClaveErroneaYCorreoDesconocidoYSuBotonLlevaARegistro()
        {
            // A wrong password and an unknown address give the same message, and the page stays on
            // login.
            Assert.Contains(Error("Correo o contraseña incorrectos"), Entrar(NuevoUsuario(), "otra"));
            Assert.StartsWith("==== Iniciar Sesión ====", Pantalla);
            Hacer("answer Aceptar", "type txtEmail nadie@correo.mx", "type txtPassword clave1", "tap btnLogin");
            Assert.Contains(Error("Correo o contraseña incorrectos"), Pantalla);
            Assert.StartsWith("==== Registro ====", Hacer("answer Aceptar", "tap Registrarse"));
        }

        [Fact]
        public void ElMenuAbreCadaSeccionYCerrarSesionVuelveALogin()
        {
            Entrar(NuevoUsuario());
            var titulos = new[] { "Estacionarse", "Gestión del Perfil", "Monederos Vialto", "Infracciones", "Gestión de Vehículos", "Eliminar Cuenta" };
            // Rows map to titulos[fila - 1], e.g. row 4 opens Infracciones. Row 1 comes last
            // because login already lands on Estacionarse, where opening it first would prove
            // nothing.
            foreach (var fila in new[] { 2, 3, 4, 5, 6, 1 })
                Assert.StartsWith("==== " + titulos[fila - 1] + " ====", Hacer("menu", "row navigationDrawerList " + fila));
            // Row 7 logs out: besides returning to login, it clears UserLoged and sets
            // KeepSessionActive to 0.
            Assert.StartsWith("==== Iniciar Sesión ====", Hacer("menu", "row navigationDrawerList 7"));
            Assert.False(App.UserLoged);
            Assert.Equal(0, Propiedades.Current.Properties["KeepSessionActive"]);
        }

        [Fact]
        public void PerfilCambiaNombreApellidosYClaveQueElServidorGuarda()
        {
            var correo = NuevoUsuario();
            Entrar(correo);
            Hacer("menu", "row navigationDrawerList 2");
            foreach (var campo in new[] { "txtNombre] ___ ANA", "txtApellidos] ___ LOPEZ", "txtEmail] ___ " + correo })
                Assert.Contains("[" + campo + " ___ (desactivado)", Pantalla);
            // Each edit icon enables its field, and saving needs the current password clave1 in
            // txtPassword.
            Hacer("tap btnCambiarNombreImage", "type txtNombre BEA", "tap btnCambiarApellidosImage", "type txtApellidos RUIZ",
                "tap btnCambiarPassword", "type txtNewPassword clave2", "type txtConfirmNewPassword clave2", "type txtPassword clave1", "tap btnGuardarCambios");
            Assert.Contains("** ALERTA: Información | Datos actualizados correctamente |", Pantalla);
            // In the same session the profile shows the new data and asks for the new password.
            Assert.Contains("[txtNombre] ___ BEA ___ (desactivado)", Hacer("answer Aceptar", "menu", "row navigationDrawerList 5", "menu", "row navigationDrawerList 2"));
            Hacer("tap btnCambiarApellidosImage", "type txtApellidos DIAZ", "type txtPassword clave2", "tap btnGuardarCambios");
            Assert.Contains("** ALERTA: Información | Datos actualizados correctamente |", Pantalla);
            // Logging out and back in with clave2, then seeing BEA DIAZ, shows both saves reached
            // the server.
            Hacer("answer Aceptar", "menu", "row navigationDrawerList 7", "type txtEmail " + correo, "type txtPassword clave2", "tap btnLogin");
            Assert.Contains("[lblTituloMenu] ParkApp - BEA DIAZ", Hacer("menu"));
        }

        [Fact]
        public void PerfilRechazaClaveActualErroneaNombreVacioYClavesNuevasDistintas()
        {
            var correo = NuevoUsuario();
            Assert.DoesNotContain("btnGuardarCambios", Entrar(correo) + Hacer("menu", "row navigationDrawerList 2"));
            Hacer("tap btnCambiarNombreImage", "type txtPassword mala", "answer Aceptar", "tap btnGuardarCambios");
            Assert.Contains(Error("Su contraseña es incorrecta, escriba su contraseña para guardar los cambios"), Pantalla);
            // Emptying the name raises its alert at once; saving with it still empty is refused
            // with a different message.
            Assert.Contains(Error("Ingrese El Nombre"), Hacer("answer Aceptar", "type txtPassword clave1", "type txtNombre"));
            Hacer("answer Aceptar", "tap btnGuardarCambios");
            Assert.Contains(Error("Para cambiar el Nombre, ingrese un Nombre"), Pantalla);
            Hacer("answer Aceptar", "type txtNombre BEA", "tap btnCambiarPassword", "type txtNewPassword nueva1", "type txtConfirmNewPassword nueva2");
            Assert.Contains(Error("Las nuevas contraseñas no coinciden"), Pantalla);
            Hacer("answer Aceptar", "tap btnGuardarCambios");
            Assert.Contains(Error("La nueva contraseña no coincide con su confirmación"), Pantalla);
            // The backend still has the name ANA under clave1, so none of the refused saves
            // reached it.
            Assert.Equal("ANA", (string)Api("Users/login", new { Email = correo, Password = "clave1" })["ResponseBody"][0]["Nombre"]);
        }

        [Fact]
        public void EliminarCuentaLaBorraEnElServidorYVuelveALogin()
        {
            var correo = NuevoUsuario();
            Entrar(correo);
            Assert.Contains("[txtEmail] ___ " + correo + " ___ (desactivado)", Hacer("menu", "row navigationDrawerList 6"));
            Assert.Contains("** ALERTA: Información | Su cuenta ha sido eliminada. Gracias por usar CalmeTro. |", Hacer("tap btnEliminarCuenta"));
            Assert.StartsWith("==== Iniciar Sesión ====", Hacer("answer Aceptar"));
            // The same credentials now fail at login, proving the server removed the account.
            Assert.Contains(Error("Correo o contraseña incorrectos"), Hacer("type txtEmail " + correo, "type txtPassword clave1", "tap btnLogin"));
        }
    }
}
