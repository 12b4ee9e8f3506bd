/*
 * Plain data classes with public fields and, in a few, starting values, and no methods: records
 * and requests exchanged as JSON, and the view models the screens fill. Where Newtonsoft.Json
 * reads or writes them, JSON keys match the field names, except for the two fields renamed with
 * JsonProperty. Nullable fields are the ones that may come without a value. Item lines grouped in
 * a ListaItem form both the sale cart that PosHandler edits and the item list of a Documento or an
 * AltaOModificacionDocumentoViewModel.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// Modelos y view models que usan las pantallas y el ApiController.

[Serializable]
public class Sucursal
{
    public int id;
    public string nombre;
    public int idPlaza;
}

/// <summary>
/// Sucursal, Plaza, Caja and Credenciales are the only classes here marked [Serializable], which
/// Unity's serializer and inspector need before they handle a class as a field; Newtonsoft.Json
/// needs no such mark.
/// </summary>
[Serializable]
public class Plaza
{
    public int id;
    public string nombre;
}

[Serializable]
public class Caja
{
    /// <summary>
    /// This field is capitalized, while Sucursal and Plaza use id. Newtonsoft.Json matches names
    /// case-insensitively on read, so it fills this field from an id or an Id key, but it writes
    /// the name as declared.
    /// </summary>
    public int Id;
}

[Serializable]
public class Credenciales
{
    public int id;
    public string nombre;
}

public class Marca
{
    public int Id;
    public string Nombre;
}

public class Origen
{
    public int Id;
    public string Nombre;
}

public class Categoria
{
    public int Id;
    public string Nombre;
    /// <summary>
    /// Starts as an empty list, so a Categoria built in code, or read from JSON that lacks this
    /// key, does not begin with a null list.
    /// </summary>
    public List<Subcategoria> Subcategorias = new List<Subcategoria>();
}

public class Subcategoria
{
    public int Id;
    public string Nombre;
}

public class TipoServicio
{
    public int Id;
    public string TipoServicioNombre;
}

public class ProductoResultado
{
    public int Id;
    public string CodigoInterno;
    public string CodigoProveedor;
    public string CodigoReferencia;
    public string NombreCorto;
    public string DescripcionProducto;
    public string Medida;
    public int? IdMarca;
    public int? IdOrigen;
    public int? IdCategoria;
    public int? IdSubcategoria;
    public List<string> Oems;
    public List<string> NumerosParte;
    public int? TotalStock;
    public int? IdUbicacionStock;
    public string NombreUbicacion;
    /// <summary>
    /// When a product first enters the cart, PosHandler copies Precio into Item.PrecioUnitario and
    /// DescripcionProducto into Descripcion, and copies CodigoInterno and NombreUbicacion
    /// unchanged.
    /// </summary>
    public decimal Precio;
    public decimal? CostoFacturaNeto;
}

public class DescuentoActivoProductoViewModel
{
}

public class Item
{
    /// <summary>
    /// PosHandler identifies a cart line by Codigo, IdTipoItem and IdUbicacionStock together, and
    /// it reads Codigo.Value for every line it lists, so any item placed in the cart needs a
    /// Codigo, whether it is a product or a service.
    /// </summary>
    public int? Codigo;
    public string CodigoInterno;
    public string Descripcion;
    public decimal PrecioUnitario;
    /// <summary>
    /// Cantidad and IdTipoItem both start at 1. PosHandler treats IdTipoItem 1 as a product whose
    /// units are taken from stock, and it labels any other value as Servicio, with no stock change.
    /// </summary>
    public int Cantidad = 1;
    public int IdTipoItem = 1;
    /// <summary>
    /// This field is part of the line key, so one product taken from two stock locations makes two
    /// lines; a null location matches only another null.
    /// </summary>
    public int? IdUbicacionStock;
    public string NombreUbicacion;
}

public class ListaItem
{
    public List<Item> Items = new List<Item>();
}

public class Documento
{
    public int? Id;
    public int NumeroDocumento;
    public int IdTipoDocumento;
    public DateTime? FechaEmision;
    public DateTime? FechaVencimiento;
    public string RutEmisor;
    public string NombreEmisor;
    public string RutReceptor;
    public string NombreReceptor;
    public string GiroEmisor;
    public string GiroReceptor;
    public string ComunaEmisor;
    public string ComunaReceptor;
    public string CiudadEmisor;
    public string CiudadReceptor;
    public string DireccionEmisor;
    public string DireccionReceptor;
    public string EmailEmisor;
    public string EmailReceptor;
    public string TelefonoEmisor;
    public string TelefonoReceptor;
    public int? IdVendedor;
    public string NombreVendedor;
    public string Comentarios;
    /// <summary>
    /// Nullable here but a plain decimal in AltaOModificacionDocumentoViewModel, so copying it
    /// across needs a value chosen for null.
    /// </summary>
    public decimal? TotalDescuentos;
    public decimal Neto;
    public decimal Iva;
    public decimal Total;
    public int IdSucursal;
    public int? IdTipoCliente;
    /// <summary>
    /// Starts as an empty ListaItem, so a new Documento can take items without a null check.
    /// </summary>
    public ListaItem ListaItem = new ListaItem();
}

public class AltaOModificacionDocumentoViewModel
{
    public int? Id;
    public string RutEmisor;
    public string NombreEmisor;
    public string RutReceptor;
    public string NombreReceptor;
    public string GiroEmisor;
    public string GiroReceptor;
    public string ComunaEmisor;
    public string ComunaReceptor;
    public string CiudadEmisor;
    public string CiudadReceptor;
    public string DireccionEmisor;
    public string DireccionReceptor;
    public string EmailEmisor;
    public string EmailReceptor;
    public string TelefonoEmisor;
    public string TelefonoReceptor;
    public int? IdVendedor;
    public string NombreVendedor;
    public string Comentarios;
    public decimal TotalDescuentos;
    public decimal Neto;
    public decimal Iva;
    public decimal Total;
    public DateTime? FechaVencimiento;
    public int IdTipoDocumento;
    public int IdSucursal;
    public int? IdTipoCliente;
    /// <summary>
    /// Has no initializer, unlike the one in Documento, so it stays null until it is assigned or
    /// read from JSON.
    /// </summary>
    public ListaItem ListaItem;
}

public class TotalesRecaudadosPorDiaViewModel
{
    public DateTime Fecha;
    public decimal Efectivo;
    public decimal TarjetaDebito;
    public decimal TarjetaCredito;
    public decimal TransferenciaBancaria;
    public decimal CuentaCorriente;
    public decimal Cheque;
    public decimal TotalRecaudado;
}

public class RetiroResultViewModel
{
    public decimal Monto;
}

// Clientes

public enum tipo_cliente
{
    Particular = 1,
    Empresa = 2,
    Colaborador = 3
}

public class Cliente
{
    public int id;
    public string id_rut;
    public string nombre;
    public DateTime fecha_alta;
    public DateTime? fecha_baja;
    public bool estado;
    public bool posee_credito;
    public int? id_credito;
    /// <summary>
    /// Stored as an int rather than a tipo_cliente; casting it to tipo_cliente gives a named member
    /// only for 1 to 3, and 0, the default, names none.
    /// </summary>
    public int id_tipoCliente;
    public string email;
    public string telefono_principal;
    public int? id_direccion;
    public int? id_contacto;
}

public class CredencialesCliente
{
    public string rut;
}

public class Direccion
{
    public string direccion;
    public string comuna;
    public string ciudad;
}

public class Contacto
{
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

/// <summary>
/// Nests Direccion and Contacto objects, while ClienteEmpresa carries the same kind of data as flat
/// strings and uses rut instead of rut_empresa.
/// </summary>
public class Empresa
{
    public string rut_empresa;
    public string razon_social;
    public string giro;
    public Direccion direccion;
    public Contacto contacto;
}

public class DatosParticular
{
    public string id_rut;
    public string nombre;
    public string fecha_nacimiento;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

public class ClienteParticular
{
    public string rut;
    public string nombre;
    public string fecha_nacimiento;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

public class ClienteEmpresa
{
    public string rut;
    public string razon_social;
    public string giro;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

// Crédito

public class CreditoCliente
{
    public string RutPersona;
    public string NombreCompleto;
    public int IdCliente;
    public DateTime ClienteFechaAlta;
    public DateTime? ClienteFechaBaja;
    public bool ClienteEstado;
    public bool ClientePoseeCredito;
    public int ClienteIdTipoCliente;
    public int IdCredito;
    public decimal Cupo;
    public decimal CupoUtilizado;
    public decimal VencimientoPeriodo;
    public DateTime? CreditoFechaAlta;
    public DateTime? CreditoFechaBaja;
    public DateTime? CreditoFechaModificacion;
    public int DiaPago;
    public float? Interez;
}

public class HistorialCreditoResult
{
    public int Id;
    public DateTime Fecha;
    public decimal Monto;
    public int? IdDocumento;
    public string Comentario;
    public int IdCredito;
    public int IdSucursal;
    /// <summary>
    /// JsonProperty makes Newtonsoft.Json read and write this field under the key nombreSucursal
    /// rather than SucursalNombre; CajeroNombre below is mapped to nombreCajero the same way.
    /// </summary>
    [JsonProperty("nombreSucursal")] public string SucursalNombre;
    public int IdCajero;
    [JsonProperty("nombreCajero")] public string CajeroNombre;
    public string RutCliente;
    public string NombreCliente;
    public string TipoMovimientoNombre;
}

public class ClienteDeudorCreditoViewModel
{
    public int idCliente;
    public string rutCliente;
    public string nombreCliente;
    public int idCredito;
    public decimal cupoUtilizado;
    /// <summary>
    /// Not nullable, so if the key is missing, Newtonsoft.Json leaves the field at
    /// DateTime.MinValue, its default, rather than null.
    /// </summary>
    public DateTime fechaUltimoUso;
    public decimal montoUltimoUso;
    public int idDocumento;
    public int idCajero;
    public string nombreCajero;
    public int idSucursal;
    public string nombreSucursal;
    public int diasDesdeUltimoUso;
}

// Solicitudes a la API

public class IdSucursalViewModel
{
    public int IdSucursal;
}

public class IdCreditoViewModel
{
    public int IdCredito;
}

public class ObtenerCreditoPorRutViewModel
{
    public string RutPersona;
}

public class ActualizarEstadoCreditoClienteViewModel
{
    public int IdCliente;
    public bool PoseeCredito;
    public int IdCajero;
    public int IdSucursal;
}

public class ActualizarCupoCreditoViewModel
{
    public int IdCredito;
    public decimal Cupo;
}

public class AbonarCupoCreditoViewModel
{
    public int IdCredito;
    public decimal Monto;
    public string Comentario;
    public int IdCajero;
    public int IdSucursal;
}

public class ObtenerAbonosCreditoPorDiaViewModel
{
    public int? IdSucursal;
    public DateTime FechaDia;
}

public class ObtenerAbonosCreditoPorMesViewModel
{
    public int? IdSucursal;
    public int Mes;
    public int Anio;
}

public class TotalesPorMesYCajaViewModel
{
    public int IdSucursal;
    public int IdCaja;
    public int Mes;
    public int Anio;
}

public class DocumentosPorTipoViewModel
{
    public int IdSucursal;
    public int IdTipoDocumento;
}

public class DocumentosPorTiposViewModel
{
    public int IdSucursal;
    public List<int> IdTiposDocumento;
}

public class AnularPagoViewModel
{
    public int NumeroDocumento;
    public string Motivo;
}

public class AltaModificarTipoServicioViewModel
{
    public int? Id;
    public string TipoServicioNombre;
}
