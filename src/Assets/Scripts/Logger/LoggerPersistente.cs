/*
 * Appends every error, assertion and exception that Unity logs, with its stack trace, to
 * crash_log.txt under the persistent data path. Each session starts with a header stamped with the
 * local time. The callback can fire from any thread, so writes are serialised by a lock.
 */
using System;
using System.IO;
using UnityEngine;

public class LoggerPersistente : MonoBehaviour
{
    private string rutaArchivo;
    private readonly object candado = new object();

    void Awake()
    {
        rutaArchivo = Path.Combine(Application.persistentDataPath, "crash_log.txt");

        Application.logMessageReceivedThreaded += RegistrarLog;

        EscribirLog("== INICIO DE SESIÓN - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ==");
    }

    void RegistrarLog(string logString, string stackTrace, LogType tipo)
    {
        if (tipo == LogType.Exception || tipo == LogType.Error || tipo == LogType.Assert)
        {
            EscribirLog($"{tipo}: {logString}\n{stackTrace}");
        }
    }

    void EscribirLog(string mensaje)
    {
        try
        {
            lock (candado) File.AppendAllText(rutaArchivo, mensaje + "\n\n");
        }
        catch (Exception e)
        {
            // A failed write is reported as a warning, which RegistrarLog's filter does not write
            // to the file.
            Debug.LogWarning("Error al escribir log persistente: " + e.Message);
        }
    }

    void OnDestroy()
    {
        Application.logMessageReceivedThreaded -= RegistrarLog;
    }
}
