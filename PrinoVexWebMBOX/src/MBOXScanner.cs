/*
 * Finds MBOX archives under a folder and records them per user in a repository. It also splits
 * each archive into message byte ranges that are stored as file records. UpdateMBOXFilesToDB
 * registers new archives on the current user and flags changed ones. Scan takes the user's list,
 * or else every archive not yet completed, registers the user's subfolders through
 * GetLocalFolders, and runs StartMBOXScan on each archive not marked completed. ReadEmailOffset
 * walks an archive in 1048576-byte reads and treats a "From " line as a boundary only when a
 * Message-ID, X-GM- or MIME-Version header follows it before the next "From " line.
 */
using TORTEZA.MemoryMappedFiles;
using PrinoVex.Web.Common;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.MBOX
{
    /// <summary>
    /// Parsing state lives in ReadEmailOffset's locals, so each archive scan starts fresh.
    /// FolderFound is the only field written after construction.
    /// </summary>
    public class MBOXScanner
    {
        /// <summary>
        /// Gives the user, MBOX file, folder and file-record repositories used by the public
        /// methods.
        /// </summary>
        readonly IMBOXRepository MBOXRepository;
        /// <summary>
        /// Supplies the storage root, FileSystem.FolderPath, and UserID. Together, root plus
        /// separator plus UserID form the user folder that stored paths are made relative to.
        /// </summary>
        AuthenticationConfig AuthenticationConfig;
        /// <summary>
        /// Read by the loops in ReadEmailOffset, which stop scanning when it is true. Being
        /// readonly, its value is fixed once construction ends.
        /// </summary>
        readonly bool StopProcess;
        /// <summary>
        /// Set to true by CheckValidFolder whenever it trims a header name. Nothing here resets it.
        /// </summary>
        bool FolderFound;

        #region " Initilization "

        /// <summary>
        /// Constructor
        /// it will initialize the entity context
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MBOXScanner(IMBOXRepository MBOXRepository, AuthenticationConfig authenticationConfig)
        {
            this.MBOXRepository = MBOXRepository;
            this.AuthenticationConfig = authenticationConfig;
        }
        #endregion // " Initilization "

        #region " Public Functions "

        /// <summary>
        /// Update the FS configuration and add souce files list
        /// </summary>
        /// <param name="FolderPath"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMBOXFilesToDB(string FolderPath)
        {
            // Searches every subfolder. A missing folder makes this call throw the directory
            // exception as it is, since no catch surrounds it.
            string[] MBOXFiles = Directory.GetFiles(FolderPath, "*.mbox", SearchOption.AllDirectories);
            if (MBOXFiles != null)
            {
                var user = MBOXRepository.UserRepo.GetCurrentUser();
                // The list is replaced, not appended to. After this call it holds only archives
                // first seen in this call; archives already in the repository, even changed ones,
                // are not added.
                user.SourceFileList = new List<MBOXFile>();
                foreach (string mbox in MBOXFiles)
                {
                    // Looks up by exact path string, so one archive reached through a differently
                    // written path counts as new.
                    MBOXFile SourceFile = MBOXRepository.MBOXFileRepo.Search(file => file.FilePath == mbox, "FilePath", false).FirstOrDefault();
                    if (SourceFile == null)
                    {
                        MBOXFile file = new MBOXFile()
                        {
                            FilePath = mbox,
                            UserID = user.ID,
                        };

                        // A new archive means the user's overall scan is no longer complete.
                        user.ScanCompleted = false;

                        MBOXRepository.MBOXFileRepo.Insert(file);
                        user.SourceFileList.Add(file);
                    }
                    else
                    {
                        FileInfo FileInfo = new FileInfo(mbox);
                        // A changed write time reopens a known archive for scanning. It is updated
                        // in the repository but not added to SourceFileList, so Scan reaches it
                        // only through its fallback search when that list is null or empty.
                        if (SourceFile.LastModificationTime != FileInfo.LastWriteTime)
                        {
                            SourceFile.ScanCompleted = false;
                            user.ScanCompleted = false;
                            MBOXRepository.MBOXFileRepo.Update(SourceFile);
                        }
                    }
                }
                // Sorted by path, so Scan processes the newly found archives in path order.
                user.SourceFileList = user.SourceFileList.OrderBy(x => x.FilePath).ToList();
                // Persists the user with the new list and the possibly cleared ScanCompleted flag.
                MBOXRepository.UserRepo.Update(user);
            }
        }

        /// <summary>
        /// Start Scan
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Scan()
        {
            // Prefers the archives registered by the last UpdateMBOXFilesToDB.
            var SourceFileList = MBOXRepository.UserRepo.GetCurrentUser().SourceFileList;
            if (SourceFileList == null || !SourceFileList.Any())
            {
                // Fallback when that list is null or empty: every archive record whose
                // ScanCompleted is false, which includes archives reopened because their write
                // time changed.
                SourceFileList = MBOXRepository.MBOXFileRepo.Search(mboxfile => mboxfile.ScanCompleted == false, "FilePath", false).ToList();
            }
            
            // The user folder: storage root, separator and UserID, the same prefix that
            // GetUserFolderPath measures.
            string FolderPath = AuthenticationConfig.FileSystem.FolderPath + Path.DirectorySeparatorChar + AuthenticationConfig.UserID;
            // Stores the user's folder records before any message record is stored. The returned
            // list is not used here.
            GetLocalFolders(FolderPath);
            if (SourceFileList != null)
            {
                foreach (var source in SourceFileList)
                {
                    // Skips archives already completed, so calling Scan again does not rescan
                    // them.
                    if (MBOXRepository.MBOXFileRepo.IsScanCompeted(source.FilePath))
                        continue;

                    // False only for an archive whose size is zero or less; such an archive stays
                    // not completed and is tried again on every Scan. A failure throws
                    // ProviderException, which ends the loop and leaves the remaining archives
                    // unscanned.
                    var result = StartMBOXScan(source.FilePath);
                    if (result)
                    {
                        MBOXRepository.MBOXFileRepo.MarkScanCompeted(source.FilePath);
                    }
                }
            }
            // True whenever the method returns; errors surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Gets the List of files and folders from specified path
        /// </summary>
        /// <param name="FolderPath">Folder Path</param>
        /// <returns>List</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<FilesystemFolder> GetLocalFolders(string FolderPath)
        {
            List<FilesystemFolder> Folders = new List<FilesystemFolder>();
            // Lists subfolders at every depth, not the folder itself. This runs before the try, so
            // a missing or unreadable folder throws the directory exception rather than a
            // ProviderException.
            List<string> PersonalFolders = Directory.GetDirectories(FolderPath, "*", SearchOption.AllDirectories)?.ToList();
            // The default string comparer places a string before any longer string it starts, so
            // each parent path sorts ahead of its children.
            PersonalFolders.Sort();
            // Every folder record gets ItemType.Email.
            ItemType personalFolder = ItemType.Email;
            try
            {
                foreach (string folderPath in PersonalFolders)
                {
                    // SourceID is the path after the prefix measured by GetUserFolderPath plus one
                    // separator, with backslashes turned into '/'. Name is the last segment after
                    // the platform separator.
                    Folders.Add(
                        new FilesystemFolder
                        {
                            SourceID = folderPath.Substring(GetUserFolderPath(folderPath).Length + 1).Replace("\\", "/"),
                            Name = folderPath.Split(Path.DirectorySeparatorChar).Last(),
                            Path = folderPath,
                            ItemType = personalFolder,
                            ParentID = MBOXHelper.GetParent(folderPath.Substring(GetUserFolderPath(folderPath).Length + 1)),
                        }
                        );
                }
                foreach (FilesystemFolder folder in Folders)
                {
                    // Inserts only folders whose SourceID is not yet stored, so repeated calls add
                    // only new folders and never change stored ones.
                    if (!MBOXRepository.FolderRepo.GetExists(DBfolder => DBfolder.SourceID == folder.SourceID))
                    {
                        MBOXRepository.FolderRepo.Insert(folder);
                    }
                }
                // Returns every folder found, including those already stored.
                return Folders;
            }
            catch (System.Exception ex)
            {
                // Any failure while building or storing the records is wrapped with error code
                // 50000, keeping the original exception as its cause.
                throw new ProviderException("Error getting folders: ", new Error((ErrorCode)50000, ex));
            }
        }

        // Parses Thunderbird MBOX
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StartMBOXScan(string MBOXFilePath)
        {
            try
            {
                long lFileSize = MBOXHelper.GetFileSize(MBOXFilePath);
                // An empty archive gives false, so Scan leaves it not completed.
                if (lFileSize <= 0)
                {
                    return false;
                } // User has provided an empty MBOX file!!!!
                // Stores the message records itself as it scans; nothing is returned.
                ReadEmailOffset(MBOXFilePath, lFileSize);
            }
            catch (Exception ex)
            {
                // Wraps any failure, including one from ReadEmailOffset, with error code 50000.
                throw new ProviderException("Error while Scanning the file : ", new Error((ErrorCode)50000, ex));
            }
            // Also reached when ReadEmailOffset returned early because the file did not open, so
            // Scan marks such an archive completed.
            return true;
        }

        // NOTE: Email msg data at Start Offset may be partial,
        // If this is not the first block read in myBuffer, AND this is the first message boundary found in the myBuffer.
        // Because when there was not a full message to return from the previous myBuffer,
        // the myBuffer start location was adjusted to read a new myBuffer starting at this message boundary? or very close to it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadEmailOffset(string MBOXFilePath, long FileSize)
        {
            CFile File = null;
            // True while a message start is held in StartOffset and that message has not yet been
            // stored.
            bool myIsStartFound = false;
            // Chooses the boundary test for the whole file. When the file opens with "From ", a
            // "From " after a single CR or LF is a boundary; otherwise "From " must follow two
            // bytes that are each CR or LF.
            bool HeaderStart = false;
            // Once set, the current message's end is held in EndOffset until a header after the
            // new boundary confirms it.
            bool EmailStart = false;     // Whether we have found the start of the next mail message
            // Inside the byte loops this stays equal to the read offset plus Index, so a marker
            // position is directly a file offset.
            long lOffset = 0;                 	// Match the current position into My CFile
            // Offset of the "F" that opens the current message; -1 when none is open.
            long StartOffset = -1;
            // Inclusive last byte of the current message, the byte before the next boundary; -1
            // while unknown.
            long EndOffset = -1;
            // Offset of that next boundary, which becomes the following message's StartOffset once
            // confirmed; -1 when none is pending.
            long PrevStart = -1;
            // Always 0; used as the index for the one-off test of the file's first bytes.
            int Number = 0;
            byte[] MailData = null;
            // Every message record gets ItemType.Email.
            ItemType MailItemType = ItemType.Email;

            try
            {
                // Folder part of the archive path, everything before the last separator. A path
                // with no separator makes Substring throw, which the catch wraps.
                string FolderPath = MBOXFilePath.Substring(0, MBOXFilePath.LastIndexOf(Path.DirectorySeparatorChar));
                // Stores one message's byte range. SourceID is "start_end", e.g. "0_4999", and
                // ParentID is the archive's folder relative to the user folder with '/'
                // separators. Messages already stored (same archive, same start) are skipped, so
                // scanning a changed archive again adds only new ones: the former last message,
                // stored up to the old end of file, is not added a second time.
                void StoreMessage(long Start, long End)
                {
                    // Math.Min keeps the substring start within FolderPath, so an archive folder
                    // no longer than the measured prefix plus one gets an empty ParentID instead
                    // of an exception.
                    FilesystemFile sourceFile = new FilesystemFile()
                    {
                        SourceID = Start.ToString() + "_" + End.ToString(),
                        MBOXFile = MBOXFilePath,
                        ItemType = MailItemType,
                        Start = Start,
                        End = End,
                        ParentID = FolderPath.Substring(Math.Min(GetUserFolderPath(MBOXFilePath).Length + 1, FolderPath.Length)).Replace("\\", "/"),
                    };

                    if (!MBOXRepository.FileRepo.GetExists(file => file.MBOXFile == sourceFile.MBOXFile && file.Start == sourceFile.Start))
                    {
                        MBOXRepository.FileRepo.Insert(sourceFile);
                    }
                }

                // CFile reads byte ranges by offset; the finally block disposes it on every exit.
                File = new CFile(MBOXFilePath);

                // Returns without storing anything and without an error.
                if (!File.OpenFile())
                {
                    // Something bad happened opening the file....
                    return;
                }

                // Read all data in the file
                while (lOffset + 11 <= FileSize && !StopProcess)    // The size of this string might change!! "Original-Mai"
                {
                    // pass a constant that seems to be sufficiently large enough to ensure that a mail message can always be found within a buffer!!

                    if (lOffset - 10 > 0)
                    {
                        // Backing up 10 bytes makes consecutive reads overlap, so a marker cut by
                        // a buffer end is seen again in the next read. The first read, at 0, is
                        // not moved.
                        lOffset -= 10;
                    }
                    MailData = null;
                    // Reads up to 1048576 bytes starting at lOffset.
                    if (File.ReadData(out MailData, (ulong)lOffset, 1048576))
                    {

                        // Runs only on the first read, where lOffset is 0. It sets HeaderStart
                        // when "From " sits at byte 0 or at byte 3 of the file.
                        if(lOffset == 0 && (IsMBOXStartMarkerFound(ref MailData, ref Number)))
                        {
                            HeaderStart = true;
                        }
                        // Index and lOffset advance together, keeping lOffset the file offset of
                        // MailData[Index].
                        for (int Index = 0; Index < MailData.Length; Index++, lOffset++)
                        {
                            // Stops 12 bytes short of the buffer end because the marker tests read
                            // up to Index + 12. At Index = Length - 12, adding 12 gives lOffset =
                            // read offset + Length; the next pass backs that up by 10.
                            if (Index+12 >= MailData.Length || StopProcess)
                            {
                                //Skip 12 chars as it may be part of 'From ' 
                                //and then used in '\nFrom ' marker
                                lOffset += 12;  
                                break;
                            }

                            // A message is open and its end is not found yet, so this looks for
                            // the next boundary.
                            if (myIsStartFound && !EmailStart)
                            {
                                // A boundary counts only when ValidateStartFrom finds a header
                                // after it before any other "From ". Its search starts at lOffset
                                // + 2, past this marker's own "Fr", and runs to the end of the
                                // file.
                                if (((!HeaderStart && IsStartMailMarkerFound(ref MailData, ref Index)) || (HeaderStart && IsMBOXStartMarkerFound(ref MailData, ref Index))) &&
                                    ValidateStartFrom(File, lOffset + 2, FileSize))
                                {
                                    // End of message was the previous message..
                                    EndOffset = lOffset - 1;
                                    // Start of message after 'From xxx' line
                                    PrevStart = EndOffset + 1;

                                    // Mark this as the end of the 'New' mail message
                                    myIsStartFound = true;
                                    // The end is provisional. It is stored only when the next
                                    // message's header is met in the branch below.
                                    EmailStart = true;
                                }
                            }
                            else
                            {
                                // 3 - Search for the next message marker; if one was 'Not' found then it's a sub-part of the current message, na make it part of the message!

                                if (myIsStartFound && EndOffset > 0)
                                {
                                    // Confirmation step: once an end is held, the next Message-ID,
                                    // X-GM- or MIME-Version header closes the current message.
                                    // Example: a message opened at 0 and a validated "From b\n" at
                                    // 500 give EndOffset 499 and PrevStart 500. The Message-ID
                                    // line at 507 then stores "0_499" and opens a message at 500.
                                    if (IsMessageIDMarkerFound(ref MailData, ref Index) || IsMIMEMarkerFound(ref MailData, ref Index))
                                    {
                                        myIsStartFound = false;
                                        EmailStart = false;
                                        // Skips empty or inverted ranges, so no record has End
                                        // before Start.
                                        if (StartOffset < EndOffset)
                                        {
                                            StoreMessage(StartOffset, EndOffset);
                                        }
                                        if (PrevStart >= 0)
                                        {
                                            // the next message starts where the current one ended
                                            myIsStartFound = true;
                                            StartOffset = PrevStart;
                                            // Setting EndOffset to -1 restarts the search for the
                                            // end of the message that was just opened.
                                            EndOffset = -1;
                                        }
                                        else
                                        {
                                            // No pending boundary: all three offsets are cleared
                                            // and no message stays open, so the next boundary line
                                            // opens a new one.
                                            long resetvalue = -1;
                                            EndOffset = resetvalue;
                                            StartOffset = resetvalue;
                                            PrevStart = resetvalue;
                                        }
                                        // Skips the start test below for this byte; the for loop
                                        // still advances Index and lOffset.
                                        continue;
                                    }
                                }

                                // 2 - Search for the next message start marker, one was found, this is the new 'Start Location' of a new message!!
                                if (!myIsStartFound)
                                {
                                    // No message is open, so the first boundary line opens one at
                                    // the "F" of "From ", without header validation.
                                    if (((!HeaderStart && IsStartMailMarkerFound(ref MailData, ref Index)) || (HeaderStart && IsMBOXStartMarkerFound(ref MailData, ref Index))))
                                    {
                                        // * Mark this as the start of a new message boundary
                                        PrevStart = -1;
                                        StartOffset = lOffset;
                                        myIsStartFound = true;
                                        EmailStart = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // Handles the last message when no end marker was found for it
                if ((StartOffset >= 0 && StartOffset < FileSize && EndOffset == -1) && myIsStartFound)
                {
                    // The open message's end was never confirmed, so its range is read again from
                    // its start. The rules are the same as in the first pass, except that a
                    // boundary here is not validated by ValidateStartFrom.
                    lOffset = StartOffset;
                    EmailStart = false;
                    bool BreakEveryLoop = false;
                    while (lOffset + 11 <= FileSize && !StopProcess && !BreakEveryLoop)    // The size of this string might change!! "Original-Mai"
                    {
                        if (lOffset - 10 > 0)
                        {
                            // Backs up 10 bytes as in the first pass.
                            lOffset -= 10;
                        }
                        
                        if (File.ReadData(out MailData, (ulong)lOffset, 1048576))
                        {
                            int Index = 0;
                            while (Index < MailData.Length)
                            {
                                // Same 12-byte margin and end-of-buffer step as in the first pass.
                                if (Index + 12 >= MailData.Length || StopProcess)
                                {
                                    //Skip 12 chars as it may be part of 'From ' 
                                    //and then used in '\nFrom ' marker
                                    lOffset += 12;
                                    break;
                                }
                                // The marker at StartOffset itself matches here again. When
                                // StartOffset is above 1, this gives EndOffset = StartOffset - 1,
                                // so the next header stores nothing (StartOffset < EndOffset
                                // fails) and StartOffset stays the same.
                                if (myIsStartFound && !EmailStart)
                                {
                                    if (((!HeaderStart && IsStartMailMarkerFound(ref MailData, ref Index)) || (HeaderStart && IsMBOXStartMarkerFound(ref MailData, ref Index))))
                                    {
                                        // End of message was the previous message..
                                        EndOffset = lOffset - 1;
                                        // Start of message after 'From xxx' line
                                        PrevStart = EndOffset + 1;

                                        // Mark this as the end of the 'New' mail message
                                        myIsStartFound = true;
                                        EmailStart = true;
                                    }
                                }
                                else
                                {
                                    // As in the first pass, a held end is confirmed by the next
                                    // Message-ID, X-GM- or MIME-Version header, and the range is
                                    // stored only when StartOffset < EndOffset.
                                    if (myIsStartFound && EndOffset > 0)
                                    {
                                        if (IsMessageIDMarkerFound(ref MailData, ref Index) || IsMIMEMarkerFound(ref MailData, ref Index))
                                        {
                                            myIsStartFound = false;
                                            EmailStart = false;
                                            if (StartOffset < EndOffset)
                                            {
                                                StoreMessage(StartOffset, EndOffset);
                                            }
                                            if (PrevStart >= 0)
                                            {
                                                // the next message starts where the current one ended
                                                myIsStartFound = true;
                                                StartOffset = PrevStart;
                                                EndOffset = -1;
                                                EmailStart = false;
                                            }
                                            else
                                            {
                                                long resetvalue = -1;
                                                EndOffset = resetvalue;
                                                StartOffset = resetvalue;
                                                PrevStart = resetvalue;
                                                EmailStart = false;
                                            }
                                        }
                                    }
                                }
                                // Advances Index and lOffset together, as the for loop does in the
                                // first pass.
                                ++Index;
                                ++lOffset;
                            }
                        }

                    }
                    // Stores whatever message is still open with End = FileSize, one past the last
                    // byte. Messages closed by a boundary end instead on the byte before it.
                    if (StartOffset < FileSize && !BreakEveryLoop)
                    {
                        StoreMessage(StartOffset, FileSize);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the repository inside StoreMessage, is wrapped
                // with error code 50000.
                throw new ProviderException("Error while Reading mail Offset  : ", new Error((ErrorCode)50000, ex));
            }
            finally
            {
                // Runs on every exit, including the early return when the file fails to open.
                if (File != null) { File.Dispose(); }
                File = null;
            }
        }

        /// <summary>
        /// Callers skip the length of the returned string plus one character to get a path relative
        /// to the user folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUserFolderPath(string Path)
        {
            string RelativePath = null;
            // A path containing ".mbox" anywhere is treated as an archive file and loses its last
            // segment, even when ".mbox" appears in a folder name.
            if (Path.Contains(".mbox"))
            {
                int LastIndex1 = Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                RelativePath = Path.Substring(0, LastIndex1);
            }
            else
            {
                RelativePath = Path;
            }
            
            // Length of the user root folder, root + "\" + UserID, plus one character. With root
            // "C:\data" and user "7" this is 9 + 1 = 10, so the first 10 characters of the path
            // are taken; a separator is appended first, so the user folder itself also fits.
            int sizeofUserFolder = (AuthenticationConfig.FileSystem.FolderPath+System.IO.Path.DirectorySeparatorChar+AuthenticationConfig.UserID).Length + 1;
            // Only lengths are used, not a check that the path really starts with the user folder.
            // Substring throws when the path plus one separator is shorter than sizeofUserFolder.
            // The result is what MBOXHelper.GetParent returns for that prefix.
            return MBOXHelper.GetParent((RelativePath + System.IO.Path.DirectorySeparatorChar).Substring(0, sizeofUserFolder));
        }

        /// <summary>
        /// Scans from startOffset toward endOffset in reads of up to 1048576 bytes. Returns true
        /// when a Message-ID, X-GM- or MIME-Version header comes before any "From " marker of
        /// either form. Returns false when a "From " comes first or when neither appears.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateStartFrom(CFile File, long startOffset, long endOffset)
        {
            bool IsValid = false;
            int readLength = 1048576;
            byte[] data = null;

            while (startOffset < endOffset)
            {
                if (startOffset + readLength > endOffset)
                {
                    // Shortens the last read to the bytes that remain.
                    readLength = (int)(endOffset - startOffset);
                }
                File.ReadData(out data, (ulong)startOffset, (uint)readLength);
                // Index + 12 < data.Length keeps the 13-byte MIME test inside the array. The last
                // 12 bytes of each read are not tested as marker starts, and reads do not overlap,
                // since startOffset advances by the full readLength.
                for (int Index = 0; Index + 12 < data.Length; Index++)
                {
                    // At each position the header tests run before the "From " tests. Both "From "
                    // forms count here, whatever HeaderStart is.
                    if (IsMessageIDMarkerFound(ref data, ref Index) || IsMIMEMarkerFound(ref data, ref Index))
                    {
                        IsValid = true;
                        return IsValid;
                    }
                    else if (IsStartMailMarkerFound(ref data, ref Index) || IsMBOXStartMarkerFound(ref data, ref Index))
                    {
                        IsValid = false;
                        return IsValid;
                    }
                }
                startOffset += readLength;
            }
            return IsValid;
        }

        // Looks like these could need more work, as they are not really rfc2822 compliant.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsMIMEMarkerFound(ref byte[] bytMailData, ref int Index)
        {
            if (Index - 1 >= 0)
            {
                if ((bytMailData[Index - 1] == '\n' || bytMailData[Index - 1] == '\r') &&
                (bytMailData[Index] == 'M' || bytMailData[Index] == 'm') &&
                (bytMailData[Index + 1] == 'I' || bytMailData[Index + 1] == 'i') &&
                (bytMailData[Index + 2] == 'M' || bytMailData[Index + 2] == 'm') &&
                (bytMailData[Index + 3] == 'E' || bytMailData[Index + 3] == 'e') &&
                bytMailData[Index + 4] == '-' &&
                (bytMailData[Index + 5] == 'V' || bytMailData[Index + 5] == 'v') &&
                (bytMailData[Index + 6] == 'E' || bytMailData[Index + 6] == 'e') &&
                (bytMailData[Index + 7] == 'R' || bytMailData[Index + 7] == 'r') &&
                (bytMailData[Index + 8] == 'S' || bytMailData[Index + 8] == 's') &&
                (bytMailData[Index + 9] == 'I' || bytMailData[Index + 9] == 'i') &&
                (bytMailData[Index + 10] == 'O' || bytMailData[Index + 10] == 'o') &&
                (bytMailData[Index + 11] == 'N' || bytMailData[Index + 11] == 'n') &&
                bytMailData[Index + 12] == ':')
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if ((bytMailData[Index] == 'M' || bytMailData[Index] == 'm') &&
                (bytMailData[Index + 1] == 'I' || bytMailData[Index + 1] == 'i') &&
                (bytMailData[Index + 2] == 'M' || bytMailData[Index + 2] == 'm') &&
                (bytMailData[Index + 3] == 'E' || bytMailData[Index + 3] == 'e') &&
                bytMailData[Index + 4] == '-' &&
                (bytMailData[Index + 5] == 'V' || bytMailData[Index + 5] == 'v') &&
                (bytMailData[Index + 6] == 'E' || bytMailData[Index + 6] == 'e') &&
                (bytMailData[Index + 7] == 'R' || bytMailData[Index + 7] == 'r') &&
                (bytMailData[Index + 8] == 'S' || bytMailData[Index + 8] == 's') &&
                (bytMailData[Index + 9] == 'I' || bytMailData[Index + 9] == 'i') &&
                (bytMailData[Index + 10] == 'O' || bytMailData[Index + 10] == 'o') &&
                (bytMailData[Index + 11] == 'N' || bytMailData[Index + 11] == 'n') &&
                bytMailData[Index + 12] == ':')
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Matches "Message-Id:" in any letter case at Index, reading through Index + 10. From
        /// Index 2 on it needs a CR or LF just before; at Index 0 or 1 the preceding byte is not
        /// checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsMessageIDMarkerFound(ref byte[] bytMailData, ref int Index)
        {

            if (Index - 1 > 0)
            {
                if ((bytMailData[Index - 1] == '\n' || bytMailData[Index - 1] == '\r') &&
                (bytMailData[Index] == 'm' || bytMailData[Index] == 'M') &&
                (bytMailData[Index + 1] == 'e' || bytMailData[Index + 1] == 'E') &&
                (bytMailData[Index + 2] == 's' || bytMailData[Index + 2] == 'S') &&
                (bytMailData[Index + 3] == 's' || bytMailData[Index + 3] == 'S') &&
                (bytMailData[Index + 4] == 'a' || bytMailData[Index + 4] == 'A') &&
                (bytMailData[Index + 5] == 'g' || bytMailData[Index + 5] == 'G') &&
                (bytMailData[Index + 6] == 'e' || bytMailData[Index + 6] == 'E') &&
                bytMailData[Index + 7] == '-' &&
                (bytMailData[Index + 8] == 'i' || bytMailData[Index + 8] == 'I') &&
                (bytMailData[Index + 9] == 'd' || bytMailData[Index + 9] == 'D') &&
                bytMailData[Index + 10] == ':')
                {
                    return true;
                }
                else if ((bytMailData[Index] == 'X') && (bytMailData[Index + 1] == '-') &&
                (bytMailData[Index + 2] == 'G') && (bytMailData[Index + 3] == 'M') &&
                (bytMailData[Index + 4] == '-'))
                {
                    return true;


                }

                else
                {
                    return false;
                }
            }
            else
            {
                if ((bytMailData[Index] == 'm' || bytMailData[Index] == 'M') &&
                (bytMailData[Index + 1] == 'e' || bytMailData[Index + 1] == 'E') &&
                (bytMailData[Index + 2] == 's' || bytMailData[Index + 2] == 'S') &&
                (bytMailData[Index + 3] == 's' || bytMailData[Index + 3] == 'S') &&
                (bytMailData[Index + 4] == 'a' || bytMailData[Index + 4] == 'A') &&
                (bytMailData[Index + 5] == 'g' || bytMailData[Index + 5] == 'G') &&
                (bytMailData[Index + 6] == 'e' || bytMailData[Index + 6] == 'E') &&
                bytMailData[Index + 7] == '-' &&
                (bytMailData[Index + 8] == 'i' || bytMailData[Index + 8] == 'I') &&
                (bytMailData[Index + 9] == 'd' || bytMailData[Index + 9] == 'D') &&
                bytMailData[Index + 10] == ':')
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        // Since we use rfc822 style From this will work well with the MBOX format.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsStartMailMarkerFound(ref byte[] bytMailData, ref int Index)
        {

            if (Index - 2 >= 0)
            {
                if ((bytMailData[Index - 2] == '\n' || bytMailData[Index - 2] == '\r') &&
                (bytMailData[Index - 1] == '\n' || bytMailData[Index - 1] == '\r') &&
                bytMailData[Index] == 'F' &&
                (bytMailData[Index + 1] == 'r') &&
                (bytMailData[Index + 2] == 'o') &&
                (bytMailData[Index + 3] == 'm') &&
                (bytMailData[Index + 4] == ' '))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (bytMailData[Index] == 'F' &&
                (bytMailData[Index + 1] == 'r') &&
                (bytMailData[Index + 2] == 'o') &&
                (bytMailData[Index + 3] == 'm') &&
                (bytMailData[Index + 4] == ' '))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Matches case-sensitive "From " at Index. From Index 2 on it needs only one CR or LF just
        /// before. At Index 0 or 1 nothing before is checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsMBOXStartMarkerFound(ref byte[] bytMailData, ref int Index)
        {

            if (Index - 2 >= 0)
            {
                if ((bytMailData[Index - 1] == '\n' || bytMailData[Index - 1] == '\r') &&
                bytMailData[Index] == 'F' &&
                (bytMailData[Index + 1] == 'r') &&
                (bytMailData[Index + 2] == 'o') &&
                (bytMailData[Index + 3] == 'm') &&
                (bytMailData[Index + 4] == ' '))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (bytMailData[Index] == 'F' &&
                (bytMailData[Index + 1] == 'r') &&
                (bytMailData[Index + 2] == 'o') &&
                (bytMailData[Index + 3] == 'm') &&
                (bytMailData[Index + 4] == ' '))
                {
                    return true;
                }
                else if (bytMailData[3] == 'F' &&
                (bytMailData[4] == 'r') &&
                (bytMailData[5] == 'o') &&
                (bytMailData[6] == 'm') &&
                (bytMailData[7] == ' '))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region "other interface related functions"

        /// <summary>
        /// Trims trailing header names from the value and sets FolderFound on each trim. The tests
        /// run in the listed order, so a later one can trim what an earlier one left.
        /// "Inbox\r\nFrom\r\nDate" loses "\r\nDate" and then "\r\nFrom", giving "Inbox".
        /// "Inbox\r\nDate\r\nFrom" gives "Inbox\r\nDate", since the Date test has already passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CheckValidFolder(string finalValue)
        {
            try
            {
                if (finalValue.EndsWith("\r\nReceived"))
                {
                    // Cuts at the first occurrence, not only the trailing one: "A\r\nReceived
                    // B\r\nReceived" gives "A".
                    finalValue = finalValue.Substring(0, finalValue.IndexOf("\r\nReceived"));
                    FolderFound = true;
                }
                if (finalValue.EndsWith("\r\nDelivered-To"))
                {
                    finalValue = finalValue.Substring(0, finalValue.IndexOf("\r\nDelivered-To"));
                    FolderFound = true;
                }
                if (finalValue.EndsWith("\r\nMIME-Version"))
                {
                    finalValue = finalValue.Substring(0, finalValue.IndexOf("\r\nMIME-Version"));
                    FolderFound = true;
                }
                if (finalValue.EndsWith("\r\nReturn-Path"))
                {
                    finalValue = finalValue.Substring(0, finalValue.IndexOf("\r\nReturn-Path"));
                    FolderFound = true;
                }
                if (finalValue.EndsWith("\r\nDate"))
                {
                    finalValue = finalValue.Substring(0, finalValue.IndexOf("\r\nDate"));
                    FolderFound = true;
                }

                if (finalValue.EndsWith("\r\nFrom"))
                {
                    finalValue = finalValue.Substring(0, finalValue.IndexOf("\r\nFrom"));
                    FolderFound = true;
                }
                if (finalValue.EndsWith("\r\nX-Gmail-Snooze-Due-Date"))
                {
                    finalValue = finalValue.Substring(0, finalValue.IndexOf("\r\nX-Gmail-Snooze-Due-Date"));
                    FolderFound = true;
                }
                return finalValue;
            }
            catch (Exception)
            {
                // For null input EndsWith throws, and null is returned as given.
                return finalValue;
            }
        }
        #endregion
    }
}
