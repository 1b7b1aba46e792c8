// Stand-in for CalmeTro's backend (the real one cannot be had here): every
// "UsuarioFinal/api/..." endpoint, answered from the request and the state in memory.
using System.Globalization;
using Newtonsoft.Json.Linq;
using static CalmeTro.Server.Json;

namespace CalmeTro.Server
{
    public class Backend
    {
        static readonly string[] IdUsuario = { "Id_usuariof", "Id_Usuario", "IdUsuario", "usuarioId", "Usuario", "UserId" };
        static readonly string[] NombreMunicipio = { "Municipio", "NombreMunicipio", "Municipio_usuario" };
        static readonly string[] IdMunicipio = { "Id_municipio", "IdMunicipio", "MunicipioId" };

        public string Base = "http://127.0.0.1:5080/";
        readonly object candado = new object();
        readonly Dictionary<string, Func<JToken, object>> rutas = new(StringComparer.OrdinalIgnoreCase);
        readonly List<EstadoMx> estados = new();
        readonly List<Municipio> municipios = new();
        readonly List<Infraccion> infracciones = new();
        readonly List<Usuario> usuarios = new();
        readonly List<Vehiculo> vehiculos = new();
        readonly List<Bono> bonos = new();
        readonly List<Estacionamiento> estacionamientos = new();
        readonly Dictionary<(long, int), double> monederos = new();      // (usuario, municipio) -> time in its unit
        readonly Dictionary<string, Action> pagosPendientes = new();     // card payments waiting for Pagos/Confirmar
        long ultimoUsuario, ultimoVehiculo, ultimoBono, ultimaReferencia;   // ids and references count up from 1

        public Backend(string archivoDatos)
        {
            var datos = JObject.Parse(File.ReadAllText(archivoDatos));
            foreach (var e in datos["estados"]) estados.Add(new EstadoMx { Id = (int)e["Id_estado"], Nombre = (string)e["Estado"] });
            foreach (var m in datos["municipios"])
                municipios.Add(new Municipio
                {
                    Id = (int)m["Id_municipio"], Nombre = (string)m["Municipio"], IdEstado = (int)m["Id_estado"],
                    Unidad = (string)m["Unidad"], CostoHr = (double)m["CostroHr"], TipoMedida = (string)m["TipoMedida"]
                });
            foreach (var i in datos["infracciones"])
                infracciones.Add(new Infraccion
                {
                    Id = (long)i["Id"], Folio = (string)i["Folio"], Fecha = (string)i["Fecha"], Matricula = (string)i["Matricula"],
                    Marca = (string)i["Marca"], Modelo = (string)i["Modelo"], Color = (string)i["Color"], Descripcion = (string)i["Descripcion"],
                    Monto = (double)i["Monto"], Municipio = PorNombre((string)i["Municipio"]), Tipo = (int)i["Tipo"],
                    Pagada = (bool)i["Pagada"], Imagen = (string)i["Imagen"]
                });
            Registrar();
        }

        /// <summary>Answers one request, or null for an unknown route.</summary>
        public object Atender(string ruta, JToken cuerpo)
        {
            lock (candado) return rutas.TryGetValue(ruta, out var f) ? f(cuerpo) : null;
        }

        public string ImagenInfraccion(long id)
        {
            lock (candado) return infracciones.Find(i => i.Id == id)?.Imagen;
        }

        // ---- answers ----
        public static object Ok(object cuerpo) => new { ResponseBody = cuerpo, Error = "" };
        public static object Err(string mensaje) => new { ResponseBody = new object[0], Error = mensaje };
        static object Mensaje(string texto) => Ok(new[] { new { Mensaje = texto } });
        static object N(double v) => Math.Abs(v - Math.Round(v)) < 1e-9 ? (object)(long)Math.Round(v) : Math.Round(v, 4);
        static string F(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        string Pasarela(string referencia) => Base + "Pasarela/Pagar?Referencia=" + referencia;
        string NuevaReferencia() => "CT" + DateTime.Now.ToString("yyMMdd") + (++ultimaReferencia).ToString("D6");

        static object UsuarioJson(Usuario u) => new
        {
            Id_usuariof = u.Id, u.Nombre, u.Apellido, u.Correo, u.Estado, Municipio = u.Municipio.Nombre, Id_municipio = u.Municipio.Id
        };
        static object VehiculoJson(Vehiculo v) => new { Id_vehiculo = v.Id, v.Matricula, v.Marca, v.Modelo, v.Color };
        static object ConfigJson(Municipio m) => new
        {
            Id_municipio = m.Id, Municipio = m.Nombre, m.Unidad, CostroHr = N(m.CostoHr), m.TipoMedida
        };

        // ---- lookups ----
        Municipio PorNombre(string nombre) =>
            municipios.Find(m => string.Equals(m.Nombre, (nombre ?? "").Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>By name first, else by id (extra id names for the callers that use them).</summary>
        Municipio MunicipioDe(JToken b, params string[] otrosIds)
        {
            var m = PorNombre(Texto(b, NombreMunicipio));
            if (m != null) return m;
            double? id = Numero(b, IdMunicipio.Concat(otrosIds).ToArray());
            return id > 0 ? municipios.Find(x => x.Id == (int)id) : null;
        }

        Usuario UsuarioDe(JToken b)
        {
            double? id = Numero(b, IdUsuario);
            var u = id == null ? null : usuarios.Find(x => x.Id == (long)id);
            if (u != null) return u;
            string correo = Texto(b, "Correo", "CorreoUsuario", "Email");
            return correo == "" ? null : usuarios.Find(x => string.Equals(x.Correo, correo, StringComparison.OrdinalIgnoreCase));
        }

        static string Placa(JToken b) => Texto(b, "Matricula").ToUpperInvariant();
        double Monedero(long usuario, int municipio) => monederos.TryGetValue((usuario, municipio), out double s) ? s : 0;

        void Estacionar(Usuario u, string matricula, Municipio m, double tiempo)
        {
            var inicio = DateTime.Now;
            double horas = m.EnHoras(tiempo);
            estacionamientos.Add(new Estacionamiento
            {
                UsuarioId = u.Id, Matricula = matricula, Municipio = m, Inicio = inicio, Fin = inicio.AddHours(horas), Horas = horas
            });
        }

        static string Activado(string matricula, double tiempo, Municipio m) =>
            $"Estacionamiento activado para el vehículo {matricula} hasta las {DateTime.Now.AddHours(m.EnHoras(tiempo)):HH:mm} hrs.";

        // ---- endpoints ----
        void Registrar()
        {
            const string SinUsuario = "Usuario no encontrado";

            rutas["Estados/getEstados"] = b => Ok(estados.Select(e => new { Id_estado = e.Id, Estado = e.Nombre }).ToList());

            rutas["Municipios/getMunicipios"] = b =>
            {
                string nombre = Texto(b, "Estado", "NombreEstado");
                double? id = Numero(b, "Id_estado", "IdEstado");
                var e = estados.Find(x => string.Equals(x.Nombre, nombre, StringComparison.OrdinalIgnoreCase)) ?? estados.Find(x => x.Id == id);
                if (e == null) return Err("Estado no encontrado");
                return Ok(municipios.Where(m => m.IdEstado == e.Id)
                    .Select(m => new { Id_municipio = m.Id, Municipio = m.Nombre, Id_estado = m.IdEstado }).ToList());
            };

            rutas["Municipios/getMunicipioConfig"] = b =>
            {
                var m = MunicipioDe(b, "id") ?? PorNombre(Texto(b, "nombre"));   // ComprarMonedero sends { id = 0, nombre }
                return m == null ? Err("No se encontró la configuración del municipio") : Ok(new[] { ConfigJson(m) });
            };

            rutas["Users/setUser"] = b =>
            {
                string nombre = Texto(b, "Nombre"), apellido = Texto(b, "Apellidos", "Apellido");
                string correo = Texto(b, "Email", "Correo"), password = Texto(b, "Password", "Contrasena");
                var m = MunicipioDe(b);
                if (nombre == "" || correo == "" || password == "") return Err("Faltan datos obligatorios para el registro");
                if (m == null) return Err("Seleccione un municipio válido");
                if (usuarios.Any(x => string.Equals(x.Correo, correo, StringComparison.OrdinalIgnoreCase)))
                    return Err($"El correo {correo} ya está registrado");
                var u = new Usuario
                {
                    Id = ++ultimoUsuario, Nombre = nombre, Apellido = apellido, Correo = correo, Password = password, Municipio = m,
                    Estado = estados.Find(e => e.Id == m.IdEstado).Nombre, IdDispositivo = Texto(b, "IdDispositivo")
                };
                usuarios.Add(u);
                bonos.Add(new Bono { Id = ++ultimoBono, UsuarioId = u.Id, Municipio = m, Saldo = m.Unidad == "min" ? 120 : 2 });
                monederos[(u.Id, m.Id)] = 0;
                return Mensaje($"Registro exitoso. Bienvenido(a) {nombre}, ya puede iniciar sesión.");
            };

            rutas["Users/login"] = b =>
            {
                string correo = Texto(b, "Email", "Correo"), password = Texto(b, "Password", "Contrasena");
                var u = usuarios.Find(x => string.Equals(x.Correo, correo, StringComparison.OrdinalIgnoreCase) && x.Password == password);
                return u == null ? Err("Correo o contraseña incorrectos") : Ok(new[] { UsuarioJson(u) });
            };

            rutas["Users/updateUser"] = b =>
            {
                double? id = Numero(b, "_idUser");   // the account is the one the request names, not the email it edits
                var u = usuarios.Find(x => x.Id == id);
                if (u == null) return Err(SinUsuario);
                string nombre = Texto(b, "Nombre"), apellido = Texto(b, "Apellido", "Apellidos"), password = Texto(b, "Password");
                if (nombre != "") u.Nombre = nombre;
                if (apellido != "") u.Apellido = apellido;
                if (password != "") u.Password = password;
                return Mensaje("Datos actualizados correctamente");
            };

            rutas["Users/DeleteUserAccountRequest"] = b =>
            {
                string correo = Texto(b, "Dato", "Correo", "Email");
                var u = usuarios.Find(x => string.Equals(x.Correo, correo, StringComparison.OrdinalIgnoreCase));
                if (u == null) return new { result = false, message = $"No existe una cuenta con el correo {correo}" };
                usuarios.Remove(u);
                vehiculos.RemoveAll(v => v.UsuarioId == u.Id);
                bonos.RemoveAll(x => x.UsuarioId == u.Id);
                estacionamientos.RemoveAll(x => x.UsuarioId == u.Id);
                foreach (var k in monederos.Keys.Where(k => k.Item1 == u.Id).ToList()) monederos.Remove(k);
                return new { result = true, message = "Su cuenta ha sido eliminada. Gracias por usar CalmeTro." };
            };

            rutas["Vehiculo/getVehiculos"] = b =>
            {
                var u = UsuarioDe(b);
                return u == null ? Err(SinUsuario) : Ok(vehiculos.Where(v => v.UsuarioId == u.Id).Select(VehiculoJson).ToList());
            };

            rutas["Vehiculo/setVehiculo"] = b =>
            {
                var u = UsuarioDe(b);
                string matricula = Placa(b);
                if (u == null) return Err(SinUsuario);
                if (matricula == "") return Err("La matrícula es obligatoria");
                if (vehiculos.Any(v => v.UsuarioId == u.Id && v.Matricula == matricula))
                    return Err($"La matrícula {matricula} ya está en sus vehículos");
                vehiculos.Add(new Vehiculo
                {
                    Id = ++ultimoVehiculo, UsuarioId = u.Id, Matricula = matricula,
                    Marca = Texto(b, "Marca"), Modelo = Texto(b, "Modelo", "Submarca"), Color = Texto(b, "Color")
                });
                return Ok(vehiculos.Where(v => v.UsuarioId == u.Id).Select(VehiculoJson).ToList());
            };

            Func<JToken, Vehiculo> vehiculoDe = b =>
            {
                var u = UsuarioDe(b);
                double? id = Numero(b, "vehiculoId", "Id_vehiculo", "IdVehiculo");
                return u == null || id == null ? null : vehiculos.Find(v => v.UsuarioId == u.Id && v.Id == (long)id);
            };

            rutas["Vehiculo/updateVehiculo"] = b =>
            {
                var v = vehiculoDe(b);
                if (v == null) return Err("Vehículo no encontrado");
                v.Marca = Texto(b, "Marca"); v.Modelo = Texto(b, "Modelo"); v.Color = Texto(b, "Color");
                return Mensaje("Vehículo actualizado correctamente");
            };

            rutas["Vehiculo/deleteVehiculo"] = b =>
            {
                var v = vehiculoDe(b);
                if (v == null) return Err("Vehículo no encontrado");
                vehiculos.Remove(v);
                return Mensaje($"Vehículo {v.Matricula} eliminado correctamente");
            };

            rutas["Users/setParking"] = b =>
            {
                var u = UsuarioDe(b);
                var m = MunicipioDe(b);
                string matricula = Placa(b), forma = Texto(b, "FormaPago").ToLowerInvariant();
                double tiempo = Numero(b, "TiempoEstacionamiento", "Tiempo") ?? 0;
                if (u == null) return Err(SinUsuario);
                if (m == null) return Err("Seleccione un municipio válido");
                if (matricula == "") return Err("La matrícula es obligatoria");
                if (tiempo <= 0) return Err("El tiempo de estacionamiento no es válido");
                string unidad = m.Unidad == "min" ? "minutos" : "horas";

                if (forma.Contains("monedero"))
                {
                    double saldo = Monedero(u.Id, m.Id);
                    if (saldo < tiempo) return Err($"Saldo insuficiente en su monedero: tiene {saldo} {unidad} en {m.Nombre}");
                    monederos[(u.Id, m.Id)] = saldo - tiempo;
                }
                else if (forma.Contains("bono"))
                {
                    var bono = bonos.Find(x => x.UsuarioId == u.Id);
                    if (bono == null) return Err("No cuenta con un bono");
                    if (bono.Municipio != m) return Err($"Su bono solo es válido en {bono.Municipio.Nombre}");
                    if (bono.Matricula == "") return Err("Asigne una matrícula a su bono antes de usarlo");
                    if (bono.Matricula != matricula) return Err($"Su bono solo puede usarse con la matrícula {bono.Matricula}");
                    if (bono.Saldo < tiempo) return Err($"Saldo insuficiente en su bono: le quedan {bono.Saldo} {unidad}");
                    bono.Saldo -= tiempo;
                    bono.Usado += tiempo;
                }
                else if (forma.Contains("tarjeta"))
                {
                    string referencia = NuevaReferencia();
                    pagosPendientes[referencia] = () => Estacionar(u, matricula, m, tiempo);
                    return Ok(new[] { new { Mensaje = new { URL = Pasarela(referencia), Referencia = referencia } } });
                }
                else return Err("Forma de pago no válida");

                Estacionar(u, matricula, m, tiempo);
                return Mensaje(Activado(matricula, tiempo, m));
            };

            rutas["Users/checkParking"] = b =>
            {
                var u = UsuarioDe(b);
                if (u == null) return Err(SinUsuario);
                var activos = estacionamientos.Where(p => p.UsuarioId == u.Id && p.Fin > DateTime.Now).OrderBy(p => p.Inicio).ToList();
                if (activos.Count == 0) return Err("No tiene estacionamientos activos");
                return Ok(activos.Select(p => new
                {
                    p.Matricula, Municipio = p.Municipio.Nombre, FechaEstacionamiento = F(p.Inicio),
                    HoraInicio = F(p.Inicio), HoraFin = F(p.Fin), TiempoComprado = N(p.Horas)
                }).ToList());
            };

            rutas["Monederos/getSaldoMonedero"] = b =>
            {
                var u = UsuarioDe(b);
                if (u == null) return Err(SinUsuario);
                var m = MunicipioDe(b) ?? u.Municipio;
                return Ok(new { SaldoMonedero = new { Saldo = N(Monedero(u.Id, m.Id)), m.Unidad } });
            };

            rutas["Monederos/ComprarMonedero"] = b =>
            {
                var u = UsuarioDe(b);
                var m = MunicipioDe(b);
                double tiempo = Numero(b, "TiempoComprado", "Tiempo") ?? 0;
                if (u == null) return Err(SinUsuario);
                if (m == null) return Err("Seleccione un municipio válido");
                if (tiempo <= 0) return Err("El tiempo a comprar no es válido");
                string referencia = NuevaReferencia();
                pagosPendientes[referencia] = () => monederos[(u.Id, m.Id)] = Monedero(u.Id, m.Id) + tiempo;
                return Ok(new { URL = Pasarela(referencia), Referencia = referencia });
            };

            rutas["BonosUsuarios/GetInfo"] = b =>
            {
                var u = UsuarioDe(b);
                var bono = u == null ? null : bonos.Find(x => x.UsuarioId == u.Id);
                if (bono == null) return Err("No cuenta con bonos");
                var m = MunicipioDe(b) ?? bono.Municipio;
                bool suyo = m == bono.Municipio;        // elsewhere the bonus has nothing to spend
                return Ok(new
                {
                    Bono = new
                    {
                        IdBono = bono.Id, NombreBono = bono.Nombre, bono.Matricula,
                        Saldo = suyo ? N(bono.Saldo) : 0, Usado = suyo ? N(bono.Usado) : 0, m.Unidad
                    }
                });
            };

            rutas["BonosUsuarios/SetMatricula"] = b =>
            {
                var u = UsuarioDe(b);
                double? id = Numero(b, "Id_bono", "IdBono");
                var bono = u == null ? null : bonos.Find(x => x.UsuarioId == u.Id && (id == null || x.Id == (long)id));
                string matricula = Placa(b);
                if (bono == null) return Err("Bono no encontrado");
                if (bono.Matricula != "") return Err($"Su bono ya tiene asignada la matrícula {bono.Matricula} y no se puede cambiar");
                if (matricula == "") return Err("La matrícula es obligatoria");
                bono.Matricula = matricula;
                return Ok(new { Mensaje = $"La matrícula {matricula} quedó asignada a su {bono.Nombre}" });
            };

            rutas["Users/getInfracciones"] = b =>
            {
                var u = UsuarioDe(b);
                if (u == null) return Err(SinUsuario);
                var m = MunicipioDe(b);
                string filtro = Texto(b, "Filtro", "TipoFiltro", "Filter").ToLowerInvariant();
                var placas = vehiculos.Where(v => v.UsuarioId == u.Id).Select(v => v.Matricula).ToHashSet(StringComparer.OrdinalIgnoreCase);
                var lista = infracciones.Where(i => placas.Contains(i.Matricula) && i.Municipio == m
                    && (filtro == "pagadas" ? i.Pagada : !filtro.StartsWith("pendiente") || !i.Pagada)).ToList();
                if (lista.Count == 0) return Err("No se encontraron infracciones");
                return Ok(lista.Select(i => new
                {
                    i.Id, i.Fecha, i.Folio, i.Marca, MatriculaVehiculo = i.Matricula, i.Modelo, i.Color, i.Descripcion,
                    Monto = i.Monto.ToString("0.00", CultureInfo.InvariantCulture), Municipio = i.Municipio.Nombre,
                    MunicipioId = i.Municipio.Id.ToString(), i.Tipo, MontoMunicipal = i.Monto, i.Pagada
                }).ToList());
            };

            rutas["Pagos/Confirmar"] = b =>      // the gateway's word that a card payment went through (tests only)
            {
                string referencia = Texto(b, "Referencia");
                if (pagosPendientes.Remove(referencia, out var pagar))
                {
                    pagar();
                    return Mensaje($"Pago {referencia} confirmado");
                }
                double? id = Numero(b, "IdInfraccion", "Id_infraccion", "Id");
                var inf = infracciones.Find(i => i.Id == id && !i.Pagada);
                if (inf == null) return Err("Referencia de pago no encontrada o ya confirmada");
                inf.Pagada = true;
                return Mensaje($"Infracción {inf.Folio} pagada");
            };
        }
    }
}
