/*
 * Translates guest and admin user operations between Utopia roles and nodes and the SD user
 * classes. Each public method first refreshes the caller's credentials through TokenManager and
 * then uses the access token they hold. Reads convert the fetched roles through extension methods.
 * CreateGuestUser gets or creates a guest role and, when asked, finds or creates a drawer for it
 * inside a cabinet named "SecureDrawer", sharing a newly created drawer with the role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Enums;
using jalriZa.API.Utopia.Logic;
using draleRio.Utils.Utopia.Extensions;

namespace jalriZa.API.Utopia.UtopiaSDInterface
{
    /// <summary>
    /// User actions converted between the Utopia and SDK data classes to complete a target user action
    /// </summary>
    public static class UtopiaToSDUser
    {
        /// <summary>
        /// Return Admin info for a user
        /// </summary>
        /// <param name="authToken">Authentication token</param>
        /// <param name="loginId">Utopia role id</param>
        /// <returns>Admin class object</returns>
        public static SdAdminUser GetAdmin(string authToken, int loginId)
        {
            UtopiaTokenCredentials utCreds = TokenManager.RetrieveUpdatedCredentials(authToken);
            SdAdminUser newAdmin = new SdAdminUser();
            // Any exception inside this block, from the role request or from a role whose
            // SystemPermissions or its entries are null, switches to the fallback below.
            try
            {
                Role adminRole = RoleController.Get(utCreds.AccessToken, loginId);
                newAdmin = new SdAdminUser
                {
                    sdAdminInfo = new SdAdminInfo
                    {
                        loginID = loginId,
                        login = adminRole.UserName,
                        fullName = adminRole.Name,
                        password = string.Empty
                    }
                };

                // A role with no name shows its user name as the full name.
                if (string.IsNullOrEmpty(newAdmin.sdAdminInfo.fullName))
                {
                    newAdmin.sdAdminInfo.fullName = newAdmin.sdAdminInfo.login;
                }

                newAdmin.sdAdminInfo.permissionAllDrawers = adminRole.SystemPermissions.NodeOverride.Enabled;
                newAdmin.sdAdminInfo.permissionAllGuestUsers = adminRole.SystemPermissions.Guests.Enabled;
            }
            catch
            {
                // The fallback keeps only the login ID, returns an empty permission list and skips
                // the drawer lookup.
                newAdmin = new SdAdminUser
                {
                    sdAdminInfo = new SdAdminInfo
                    {
                        loginID = loginId,
                        login = string.Empty,
                        fullName = string.Empty,
                        password = string.Empty
                    }
                };
                newAdmin.sdFolderPermissions = new List<SdFolderPermission>();
                return newAdmin;
            }

            // The drawer lookup runs outside the try, so its failures reach the caller instead of
            // the fallback.
            newAdmin.sdFolderPermissions = new List<SdFolderPermission>();
            var nodes = NodeLogic.GetDrawerNodes(utCreds);
            // Adds one folder permission per drawer node, built from that node's own Permission.
            nodes.ForEach(x => newAdmin.sdFolderPermissions.Add(x.Permission.ToSdFolderPermission(x)));

            return newAdmin;
        }
        /// <summary>
        /// Return Guest info for a user
        /// </summary>
        /// <param name="authToken">Authentication token</param>
        /// <param name="loginId">Utopia role id</param>
        /// <returns>Guest class object</returns>
        public static SdGuestUser GetGuestUser(string authToken, int loginId)
        {
            UtopiaTokenCredentials utCreds = TokenManager.RetrieveUpdatedCredentials(authToken);
            var role = RoleController.Get(utCreds.AccessToken, loginId);
            return role.ToSdGuestUser();
        }

        public static List<SdGuestUser> GetGuestUsers(string authToken)
        {
            UtopiaTokenCredentials utCreds = TokenManager.RetrieveUpdatedCredentials(authToken);
            var roles = RoleController.Get(utCreds.AccessToken, RoleEnum.Guest);
            return roles.Select(x => x.ToSdGuestUser()).ToList();
        }

        public static List<SdUserGroupInfo> GetAdminGroups(string authToken)
        {
            UtopiaTokenCredentials utCreds = TokenManager.RetrieveUpdatedCredentials(authToken);
            var roles = RoleController.Get(utCreds.AccessToken, RoleEnum.Group);
            return roles.Select(x => x.ToSdUserGroupInfo()).ToList();
        }

        public static SdGuestUser CreateGuestUser(string authToken, SdNewGuestUser sdNewGuest)
        {
            UtopiaTokenCredentials utCreds = TokenManager.RetrieveUpdatedCredentials(authToken);
            SdGuestUser result = new SdGuestUser();
            // The role is made first, because the drawer search matches on its UserName and the
            // share needs its ID.
            Role guestRole = CreateRoleIfDoesNotExist(utCreds, sdNewGuest);
            List<Permission> permissions;
            Node drawer = CreateDrawerIfNeededAndDoesNotExist(utCreds, sdNewGuest, guestRole, out permissions);

            // When addDrawer is false, permissions is empty and drawer is a blank Node, so no
            // folder permission is passed in here.
            result = guestRole.ToSdGuestUser(permissions.Select(x => x.ToSdFolderPermission(drawer, guestRole)).ToList());
            if (result.sdFolderPermissions == null || result.sdFolderPermissions.Count() == 0)
            {
                //Refetch the newly created role in order to get the system permissions
                guestRole = RoleController.Get(utCreds.AccessToken, guestRole.Id);
                // With NodeOverride enabled, the drawer is added by hand with write and delete
                // set; otherwise the result keeps the list the conversion produced.
                if (guestRole.SystemPermissions != null && guestRole.SystemPermissions.NodeOverride.Enabled)
                {
                    result.sdFolderPermissions = new List<SdFolderPermission>
                        {
                            new SdFolderPermission
                            {
                                folderID = (int)drawer.Id,
                                folder = drawer.Name,
                                fullName = drawer.Name,
                                companyName = string.Empty,
                                member = false,
                                write = true,
                                delete = true,
                                notify = false,
                                editPermission = false
                            }
                        };
                }
            }
            return result;
        }

        private static Role CreateRoleIfDoesNotExist(UtopiaTokenCredentials utCreds, SdNewGuestUser sdNewGuest)
        {
            // The role sent carries the guest type, login, full name and the credentials' account
            // ID narrowed to int; RoleController.GetOrCreate decides whether an existing role
            // matches.
            Role newRole = new Role
            {
                RoleType = RoleEnum.Guest,
                UserName = sdNewGuest.login,
                Name = sdNewGuest.fullName,
                AccountID = (int)utCreds.AccountID
            };
            return RoleController.GetOrCreate(utCreds.AccessToken, newRole);
        }

        /// <summary>
        /// Returns a blank Node and an empty list unless addDrawer is set. Otherwise it returns the
        /// drawer and a one-item list holding its Permission. For a new drawer, that is the
        /// Permission on the node that Create returned, not the share posted after it.
        /// </summary>
        private static Node CreateDrawerIfNeededAndDoesNotExist(UtopiaTokenCredentials utCreds, SdNewGuestUser sdNewGuest, Role role, out List<Permission> permissions)
        {
            Node drawer = new Node();
            permissions = new List<Permission>();
            if (sdNewGuest.addDrawer)
            {
                // Nodes are read once and used for both the cabinet and the drawer search, so a
                // cabinet created in this call is not in the list.
                List<Node> nodes = GetNodes3Deep(utCreds);
                Node cabinet = GetOrCreateCabinet(utCreds, nodes);
                drawer = GetOrCreateDrawer(utCreds, sdNewGuest, role, nodes, cabinet);
                permissions = new List<Permission> { drawer.Permission };
            }
            return drawer;
        }

        private static Node GetOrCreateCabinet(UtopiaTokenCredentials utCreds, List<Node> nodes)
        {
            long accountId = utCreds.AccountID;
            // The cabinet is matched by the exact name "SecureDrawer" and this account's ID.
            Node cabinet = nodes.FirstOrDefault(x => x.IsCabinet() && x.AccountID == accountId && x.Name == "SecureDrawer");
            if (cabinet == null)
            {
                // First throws InvalidOperationException if no account-type node for this account
                // was fetched.
                long workspaceId = nodes.First(x => x.AccountID.Equals((int)accountId) && x.SystemType == NodeEnum.Account).Id;
                cabinet = NodeLogic.CreateNode(utCreds, workspaceId, NodeEnum.Cabinet, "SecureDrawer");
            }
            return cabinet;
        }

        /// <summary>
        /// Collects nodes in three passes: NodeLogic's workspace and cabinet reads, then the
        /// non-file children returned for whatever those reads left in the shared batchItems list.
        /// GetDistinct then removes repeats.
        /// </summary>
        private static List<Node> GetNodes3Deep(UtopiaTokenCredentials utCreds)
        {
            List<Node> nodes = new List<Node>();
            List<BatchItem<Node>> batchItems = new List<BatchItem<Node>>();
            nodes.AddRange(NodeLogic.GetWorkspaceNodes(utCreds, batchItems));
            // A copy of the nodes gathered so far is passed, so the AddRange into nodes does not
            // change the list that call received.
            nodes.AddRange(NodeLogic.GetCabinetNodes(utCreds, nodes.ToList(), batchItems));
            nodes.AddRange(NodeBatchController.GetChildren(utCreds.AccessToken, batchItems).Where(x => !x.IsFile()).ToList());
            return nodes.GetDistinct();
        }

        private static Node GetOrCreateDrawer(UtopiaTokenCredentials utCreds, SdNewGuestUser sdNewGuest, Role role, List<Node> nodes, Node cabinet)
        {
            Node drawer;
            // Any fetched drawer whose name equals the role's UserName, ignoring case, is reused
            // whatever cabinet holds it; for example, role user name "Alice" matches a drawer
            // named "alice".
            Node existingDrawer = nodes.FirstOrDefault(x => x.IsDrawer() && x.Name.ToLower().Equals(role.UserName.ToLower()));

            if (existingDrawer != null)
            {
                drawer = existingDrawer;
            }
            else
            {
                // A new drawer is named with the requested login, placed under the cabinet, and
                // then shared with the role.
                drawer = NodeController.Create(utCreds.AccessToken, new Node { Name = sdNewGuest.login, ParentID = cabinet.Id, SystemType = NodeEnum.Drawer });
                CreateNodeShare(utCreds, sdNewGuest, role, drawer);
            }
            return drawer;
        }

        private static NodeShare CreateNodeShare(UtopiaTokenCredentials utCreds, SdNewGuestUser sdNewGuest, Role role, Node drawer)
        {
            // The share always grants read, while write and delete follow the guest request;
            // GetOrCreateDrawer does not use the returned share.
            NodeShare nodeShare = new NodeShare
            {
                NodeIds = new List<long> { drawer.Id },
                Permission = new Permission
                {
                    NodeID = drawer.Id,
                    RoleID = role.Id,
                    Write = sdNewGuest.write,
                    Delete = sdNewGuest.delete,
                    Read = true
                },
                Roles = new List<Role> { role }
            };
            NodeShareController.Post(utCreds.AccessToken, nodeShare);
            return nodeShare;
        }
    }
}
