/*
 * Base record shared by stored entries: id, owning user, backup kind and an optional last-update
 * time.
 */
using TELRAVIK.Domain.Enums;
using System;

namespace TELRAVIK.Domain.Models
{
    public class Backup : EntryModel
    {
        public int Id { get; set; }
        public User User { get; set; }
        public BackupTypeEnum BackupTypeEnum { get; set; }
        public DateTime? LastUpdate { get; set; }
    }
}
