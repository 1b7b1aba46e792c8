/*
 * Request bodies that hold their constructor arguments as public get/set properties, with type
 * parameters letting each caller choose every field's type. GenericRequest<T, U> adds a Data value
 * to the token-only GenericRequest<T>, so an instance carries both. The other classes hold query
 * parameters: a state for a municipality lookup, and a user, municipality and filter for
 * infraction lookups.
 */
namespace CalmeTro.Requests
{
    public class GenericRequest<T>
    {
        public T Token { get; set; }

        public GenericRequest(T token)
        {
            Token = token;
        }
    }

    /// <summary>
    /// Through inheritance an instance exposes both Token and Data.
    /// </summary>
    public class GenericRequest<T, U> : GenericRequest<T>
    {
        public U Data { get; set; }

        public GenericRequest(T token, U data) : base(token)
        {
            Data = data;
        }
    }

    public class GetMunicipiosRequest<T>
    {
        public T Estado { get; set; }

        public GetMunicipiosRequest(T estado)
        {
            Estado = estado;
        }
    }

    public class GetInfraccionesRequest<A, B, C>
    {
        public A IdUsuario { get; set; }
        public B IdMunicipio { get; set; }
        public C Filtro { get; set; }

        public GetInfraccionesRequest(A idUsuario, B idMunicipio, C filtro)
        {
            IdUsuario = idUsuario;
            IdMunicipio = idMunicipio;
            Filtro = filtro;
        }
    }

    /// <summary>
    /// Differs from GetInfraccionesRequest only in carrying Municipio where that class carries
    /// IdMunicipio.
    /// </summary>
    public class GetInfraccionesPorMunicipioRequest<A, B, C>
    {
        public A IdUsuario { get; set; }
        public B Municipio { get; set; }
        public C Filtro { get; set; }

        public GetInfraccionesPorMunicipioRequest(A idUsuario, B municipio, C filtro)
        {
            IdUsuario = idUsuario;
            Municipio = municipio;
            Filtro = filtro;
        }
    }
}
