// IAccountService is the game's sign-in; LocalAccountService is a plain stand-in for the sign-in service, which
// cannot be had here: it signs in an anonymous user whose id is kept on this machine.
using System;
using System.IO;
using Cysharp.Threading.Tasks;

namespace LostFaces.Infrastructure
{
    public interface IAccountService
    {
        /// <summary>
        /// Null until signed in.
        /// </summary>
        string UserId { get; }

        UniTask SignInAsync();
    }

    /// <summary>
    /// Signs in an anonymous user whose id is kept on this machine.
    /// </summary>
    public class LocalAccountService : IAccountService
    {
        public string UserId { get; private set; }

        public async UniTask SignInAsync()
        {
            var file = Path.Combine(UnityEngine.Application.persistentDataPath, "account.txt");
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
                File.WriteAllText(file, Guid.NewGuid().ToString("N"));
            }
            UserId = File.ReadAllText(file);
        }
    }
}
