namespace welviBex.Backup.InitialBackup.Models
{
    /// <summary>
    /// The vault, account and computer that the backup agent is registered with.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// The vault's name.
        /// </summary>
        public string VaultName { get; set; }

        /// <summary>
        /// The account on the vault.
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// The computer's name on the vault.
        /// </summary>
        public string ComputerName { get; set; }

        /// <summary>
        /// The vault's network address.
        /// </summary>
        public string NetAddress { get; set; }
    }
}
