/*
 * Contract for the client's local resources. It covers manager setup and instance registration,
 * command-line parsing, login information and presentation settings. It also covers a cache keyed
 * by session and name, local files, web resources and temporary files. Nearly every call takes
 * SessionData to select the session it works for, except the local-file and temp-file calls.
 */
using System;
using System.IO;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient
{
    public interface INetworkClientResourceProvider
    {
        void SetupManager();
        void DestroyManager();

        bool RegisterInstance(SessionData sessionData, bool hidden);

        SessionData ParseCommandLine(string commandLine);

        LoginInformation AssembleLoginInformation();

        void SaveLoginInformation(LoginInformation loginInformation);

        /// <summary>
        /// Three read/write pairs: general presentation settings, mask settings and menu-mask
        /// settings, with the last two both using ConfigPresentationMask.
        /// </summary>
        ConfigPresentation VB6ReadPresentationConfiguration(SessionData sessionData);
        void VB6WritePresentationConfig(SessionData sessionData, ConfigPresentation presentationConfig);

        ConfigPresentationMask VB6ReadMaskPresentationConfig(SessionData sessionData);
        void VB6WriteMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask maskPresentationConfig);

        ConfigPresentationMask VB6ReadMenuMaskPresentationConfig(SessionData sessionData);
        void VB6WriteMenuMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask menuMaskPresentationConfig);

        Menufile GetMenuFile(SessionData sessionData);

        string ReplaceVariables(SessionData sessionData, string sourceString);

        void ExecuteCommand(SessionData sessionData, string command);

        string CreateTempWorkingDir(SessionData sessionData);

        /// <summary>
        /// Cache entries can be read as bytes, as a string array, as a stream or as a modification
        /// time.
        /// </summary>
        byte[] LoadFileFromCache(SessionData sessionData, string name, int length);

        string[] LoadStringFromCache(SessionData sessionData, string name);

        Stream LoadStreamFromCache(SessionData sessionData, string name);

        DateTime? LoadModifiedTimeFromCacheFile(SessionData sessionData, string name);

        /// <summary>
        /// The modified date is nullable, matching the nullable time returned by
        /// LoadModifiedTimeFromCacheFile.
        /// </summary>
        void SaveFileToCache(SessionData sessionData, string name, byte[] data, DateTime? modifiedDate);

        bool[] LoadInvalidCharSetMask(SessionData sessionData);

        void SaveInvalidCharSetMask(SessionData sessionData, bool[] invalidChars);

        string[] ReadPolicy(SessionData sessionData);

        void WritePolicy(SessionData sessionData, string[] policy);

        byte[] LoadLocalFile(string path);

        void SaveLocalFile(string path, byte[] data);

        System.IO.Stream LoadLocalFileStream(string path);

        void CreateMultimediaShellLink(SessionData session, string fileName);

        /// <summary>
        /// The asynchronous loader reports through the given IAsyncResource; one synchronous
        /// overload returns the bytes directly, and the other also works through an IAsyncResource.
        /// </summary>
        void LoadWebResourceAsync(SessionData sessionData, string name, string source, IAsyncResource resource);

        byte[] LoadWebResourceSync(SessionData sessionData, string name, string source);

        void LoadWebResourceSync(SessionData sessionData, IAsyncResource resource);

        string GetTempFile();
    }
}
