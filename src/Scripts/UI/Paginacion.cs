/*
 * Tracks the current page of a list cut into fixed-size pages and gives that page's index range.
 * Example: 25 items at 10 per page make 3 pages, and page 3 covers indices 20 up to but not
 * including 25.
 */
using System;

// Paginación de una lista: páginas desde 1, índices [inicio, final) dentro del total.
public class Paginacion
{
    private readonly int totalElementos;
    private readonly int elementosPorPagina;

    public int PaginaActual { get; private set; }
    public int TotalPaginas { get; }

    public Paginacion(int totalElementos, int elementosPorPagina, int primeraPagina)
    {
        this.totalElementos = totalElementos;
        this.elementosPorPagina = elementosPorPagina;
        // With 0 items this gives 0 pages, so page 1 already counts as the last page.
        // elementosPorPagina must be above 0, and primeraPagina is not clamped.
        TotalPaginas = (int)Math.Ceiling(totalElementos / (double)elementosPorPagina);
        PaginaActual = primeraPagina;
    }

    public bool EsPrimeraPagina() => PaginaActual <= 1;

    public bool EsUltimaPagina() => PaginaActual >= TotalPaginas;

    public void SiguientePagina()
    {
        if (!EsUltimaPagina()) PaginaActual++;
    }

    public void PaginaAnterior()
    {
        if (!EsPrimeraPagina()) PaginaActual--;
    }

    public int ObtenerIndiceInicio() => (PaginaActual - 1) * elementosPorPagina;

    public int ObtenerIndiceFinal() => Math.Min(ObtenerIndiceInicio() + elementosPorPagina, totalElementos);
}
