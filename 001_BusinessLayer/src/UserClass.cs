/*
 * Reads, creates, edits and deletes application users and their role links over one Entity
 * Framework context, which a UnitOfWork wraps to reach the user, mandator, role and card
 * repositories. Read methods flatten each AspNetUser into a UserModel, taking role data from the
 * first linked role only. Write methods change tracked entities first and call Save afterwards
 * inside a try block, then report the outcome as a JObject with "success", "message" and
 * "exception" string properties and log any failure. HashPassword is static and is shared by
 * AddNewUser and EditPassword.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json.Linq;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity;
using System.Data;
using com.selvenex.services.mppa.businessLayer.Assets;

namespace com.selvenex.services.mppa.businessLayer
{
    public class UserClass
    {
        MPPAEntities context;
        /// <summary>
        /// Built over the same context passed to the constructor, so every repository here tracks
        /// entities in that one context and a single Save commits all pending changes together.
        /// </summary>
        UnitOfWork _unitOfWork;

        public UserClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
            context = _context;
        }

        /// <summary>
        /// Looks the user up by primary key and then the mandator by the user's MandatorGuid; if no
        /// mandator is found, MandatorName is left unset rather than failing.
        /// </summary>
        public Models.UserModel GetUserInfo(System.Guid userId)
        {
            var user = _unitOfWork.UserRepository.Find(userId);
            var userDetails = new Models.UserModel();

            var mandator = _unitOfWork.MandatorRepository.Find(user.MandatorGuid);

            userDetails.UserName = user.UserName;
            userDetails.id = user.Id;
            userDetails.LastName = user.LastName;
            userDetails.FirstName = user.FirstName;
            userDetails.Email = user.Email;
            userDetails.PhoneNumber = user.PhoneNumber;
            if(mandator != null)
            {
                userDetails.MandatorName = mandator.Name;
            }
            
            userDetails.MandatorGuid = user.MandatorGuid;
            userDetails.IsActive = user.IsActive;
            userDetails.HasMobileAccess = user.HasMobileAccess;

            // Get the default card of the user, or else the first one
            var usercard = user.AspNetUsers_Cards.Where(c => c.IsDefault).FirstOrDefault();

            if(usercard == null)
            {
                usercard = user.AspNetUsers_Cards.FirstOrDefault();
            }


            // Starts as an empty Card so RequestMileage can still be read when the user has no
            // cards; the repository query below may replace it with null if the linked card row is
            // not found.
            var card = new Card();

            if(usercard != null)
            {
                card = _unitOfWork.CardRepository.GetAll().Where(c => c.Guid == usercard.CardGuid).FirstOrDefault();
            }


            // Only a looked-up card can carry a stored RequestMileage; when the lookup returns
            // null the model gets false.
            userDetails.RequestMileage = card != null ? card.RequestMileage : false;

            // A user with no role gets an empty RoleGuid and the role name "No Role". Users with
            // several roles are reported by whichever role the collection yields first.
            userDetails.RoleGuid = (user.AspNetRoles.FirstOrDefault() != null) ? user.AspNetRoles.FirstOrDefault().Id : "";
            userDetails.RoleName = (user.AspNetRoles.FirstOrDefault() != null) ? user.AspNetRoles.FirstOrDefault().Name : "No Role";
            return userDetails;
        }

        /// <summary>
        /// The username match ignores case on both sides, so "Alice" finds a stored "alice". Unlike
        /// GetUserInfo, the mandator name is read without a null check, and RequestMileage is not
        /// filled in here.
        /// </summary>
        public Models.UserModel GetUserInfoByUsername(string userName)
        {
            var user = _unitOfWork.UserRepository.GetAll().Where(x => x.UserName.ToLower().Equals(userName.ToLower())).FirstOrDefault();
            var mandator = _unitOfWork.MandatorRepository.Find(user.MandatorGuid);
            var userDetails = new Models.UserModel();

            userDetails.UserName = user.UserName;
            userDetails.id = user.Id;
            userDetails.LastName = user.LastName;
            userDetails.FirstName = user.FirstName;
            userDetails.Email = user.Email;
            userDetails.PhoneNumber = user.PhoneNumber;
            userDetails.MandatorName = mandator.Name;
            userDetails.MandatorGuid = user.MandatorGuid;
            userDetails.IsActive = user.IsActive;

            userDetails.RoleGuid = (user.AspNetRoles.FirstOrDefault() != null) ? user.AspNetRoles.FirstOrDefault().Id : "";
            userDetails.RoleName = (user.AspNetRoles.FirstOrDefault() != null) ? user.AspNetRoles.FirstOrDefault().Name : "No Role";

            userDetails.HasMobileAccess = user.HasMobileAccess;

            // IsGlobalAdmin is true if any linked role is a global-admin role, not only the first.
            // The loop stops at the first match.
            foreach (var role in user.AspNetRoles)
            {
                if (role.IsGlobalAdmin)
                {
                    userDetails.IsGlobalAdmin = true;
                    break;
                }
            }

            return userDetails;
        }

        /// <summary>
        /// Builds a flat list of "Module/Permission" strings from every role of the user. For
        /// example, a module named Users with a permission named Edit gives "Users/Edit". The same
        /// pair reached through two roles appears twice, because nothing removes duplicates. The
        /// userId must parse as a Guid or the constructor throws.
        /// </summary>
        public List<string> GetUserPermissions(string userId)
        {
            var user = _unitOfWork.UserRepository.Find(new Guid(userId));

            List<string> permissions = new List<string>();
            Models.UserPermissionModel userPermission = new Models.UserPermissionModel();

            userPermission.UserName = user.UserName;
            foreach (var role in user.AspNetRoles)
            {
                userPermission.UserRole = role.Name;

                foreach (var rolePermission in role.RolePermissions)
                {
                    permissions.Add(rolePermission.ModulePermission.Module.Name + "/" + rolePermission.ModulePermission.Permission.Name);
                }
            }

            return permissions;
        }

        /// <summary>
        /// Queries the mandator once per user inside the loop. When a user has no roles, RoleGuid
        /// falls back to the all-zero Guid string, which differs from the empty string used by
        /// GetUserInfo.
        /// </summary>
        public List<Models.UserModel> GetAllUsers()
        {
            List<Models.UserModel> users = new List<Models.UserModel>();
            var allUsers = _unitOfWork.UserRepository.GetAll();

            foreach (var user in allUsers)
            {
                var roles = user.AspNetRoles;
                var mandator = _unitOfWork.MandatorRepository.Find(user.MandatorGuid);

                var newUser = new Models.UserModel
                {
                    id = user.Id,
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    MandatorGuid = user.MandatorGuid,
                    MandatorName = mandator.Name,
                    PhoneNumber = user.PhoneNumber,
                    RoleGuid = roles.Count > 0 ? roles.FirstOrDefault().Id : default(System.Guid).ToString(),
                    UserName = user.UserName,
                    IsActive = user.IsActive,
                    RoleName = roles.Count > 0 ? roles.FirstOrDefault().Name : "No Role",
                    IsGlobalAdmin = roles.Count > 0 ? roles.FirstOrDefault().IsGlobalAdmin : false,
                    HasMobileAccess = user.HasMobileAccess
                };

                users.Add(newUser);
            }
            return users;
        }

        /// <summary>
        /// Every field is copied from the model before Save is attempted. The role collection is
        /// cleared and refilled with the single role whose Id equals RoleGuid, so any extra roles
        /// the user had are dropped.
        /// </summary>
        public JObject EditUserDetails(Models.UserModel userModel)
        {
            var user = _unitOfWork.UserRepository.GetAll().Where(x => x.Id == userModel.id).SingleOrDefault();
            var role = _unitOfWork.AspNetRoleRepository.GetAll().Where(y => y.Id == userModel.RoleGuid).SingleOrDefault();

            user.LastName = userModel.LastName;
            user.FirstName = userModel.FirstName;
            user.Email = userModel.Email;
            user.IsActive = userModel.IsActive;
            user.MandatorGuid = userModel.MandatorGuid;
            user.PhoneNumber = userModel.PhoneNumber;
            user.AspNetRoles.Clear();
            user.AspNetRoles.Add(role);
            user.HasMobileAccess = userModel.HasMobileAccess;
            JObject response = new JObject();


            try
            {
                _unitOfWork.Save();

                response.Add(new JProperty("success", "true"));
                response.Add(new JProperty("message", "The user has been successfully edited"));
                response.Add(new JProperty("exception", ""));
                return response;
            }
            catch (Exception ex)
            {
                response.Add(new JProperty("success", "false"));
                response.Add(new JProperty("message", "There is an error in saving the user details."));
                // Prefers the inner exception's text, because the outer exception from a failed
                // save often wraps the database error.
                response.Add(new JProperty("exception", ex.InnerException?.ToString() ?? ex.ToString()));

                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("User/EditUserDetails");
                Log.Socket.Error("There is an error in saving the user details.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());

                return response;
            }
        }

        /// <summary>
        /// The new user gets a fresh Guid string as its Id and the all-zero Guid string as its
        /// SecurityStamp. A null Password makes HashPassword throw before anything is added to the
        /// repository.
        /// </summary>
        public JObject AddNewUser(Models.UserModel userModel)
        {
            AspNetUser user = new AspNetUser();

            user.Id = Guid.NewGuid().ToString();
            user.UserName = userModel.UserName;
            user.FirstName = userModel.FirstName;
            user.LastName = userModel.LastName;
            user.PhoneNumber = userModel.PhoneNumber;
            user.Email = userModel.Email;
            user.IsActive = userModel.IsActive;
            user.MandatorGuid = userModel.MandatorGuid;
            user.SecurityStamp = default(Guid).ToString();
            user.PasswordHash = HashPassword(userModel.Password);
            user.HasMobileAccess = userModel.HasMobileAccess;

            // SingleOrDefault throws if two roles share the Id. If no role matches, the result is
            // null and null is what gets added to the role collection.
            var role = _unitOfWork.AspNetRoleRepository.GetAll().Where(x => x.Id == userModel.RoleGuid).SingleOrDefault();


            user.AspNetRoles.Add(role);

            _unitOfWork.UserRepository.Add(user);

            JObject response = new JObject();

            try
            {
                // Any exception from Save lands in the catch below, which always answers "The user
                // already exists." whatever the actual cause.
                _unitOfWork.Save();

                response.Add(new JProperty("success", "true"));
                response.Add(new JProperty("message", "The user has been successfully added."));
                response.Add(new JProperty("exception", ""));
                return response;
            }
            catch (Exception ex)
            {
                response.Add(new JProperty("success", "false"));
                response.Add(new JProperty("message", "The user already exists."));
                response.Add(new JProperty("exception", ex.ToString()));

                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("User/AddNewUser");
                Log.Socket.Error("The user already exists.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());

                return response;
            }
        }

        /// <summary>
        /// The user is marked for deletion before the try block, so only the Save can produce the
        /// failure response; here the response carries ex.Message rather than the full exception
        /// text.
        /// </summary>
        public JObject DeleteUser(string userId)
        {
            var user = _unitOfWork.UserRepository.GetAll().Where(x => x.Id == userId).SingleOrDefault();

            _unitOfWork.UserRepository.Delete(user);

            JObject response = new JObject();

            try
            {
                _unitOfWork.Save();
                response.Add(new JProperty("success", "true"));
                response.Add(new JProperty("message", "User was successfully deleted"));
                response.Add(new JProperty("exception", ""));
                return response;
            }
            catch (Exception ex)
            {
                response.Add(new JProperty("success", "false"));
                response.Add(new JProperty("message", "An error occured"));
                response.Add(new JProperty("exception", ex.Message));

                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("User/DeleteUser");
                Log.Socket.Error("An error occured.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());

                return response;
            }
        }

        /// <summary>
        /// Returns a Base64 string of a 49-byte buffer: byte 0 stays zero, bytes 1–16 hold the
        /// random salt and bytes 17–48 hold the PBKDF2 subkey. A buffer of 49 bytes encodes to 68
        /// Base64 characters. Each call draws a new salt, so hashing the same password twice gives
        /// different strings.
        /// </summary>
        public static string HashPassword(string password)
        {
            if (password == null)
            {
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("User/HashPassword");
                Log.Socket.Error("The password cannot be null");
                throw new ArgumentNullException("password");
            }

            const int PBKDF2IterCount = 1000; // default for Rfc2898DeriveBytes
            const int PBKDF2SubkeyLength = 256 / 8; // 256 bits
            const int SaltSize = 128 / 8; // 128 bits

            byte[] salt;
            byte[] subkey;
            // Passing a salt size rather than a salt makes Rfc2898DeriveBytes generate a random
            // salt, which must be read back from the Salt property to be stored.
            using (var deriveBytes = new Rfc2898DeriveBytes(password, SaltSize, PBKDF2IterCount))
            {
                salt = deriveBytes.Salt;
                subkey = deriveBytes.GetBytes(PBKDF2SubkeyLength);
            }

            // Salt and subkey sizes are fixed, so the layout can be split again by offset alone: 1
            // + 16 + 32 = 49 bytes.
            var outputBytes = new byte[1 + SaltSize + PBKDF2SubkeyLength];
            Buffer.BlockCopy(salt, 0, outputBytes, 1, SaltSize);
            Buffer.BlockCopy(subkey, 0, outputBytes, 1 + SaltSize, PBKDF2SubkeyLength);
            return Convert.ToBase64String(outputBytes);
        }

        /// <summary>
        /// A password mismatch is reported through the same catch as a save failure, by throwing a
        /// plain Exception. Its exception field then holds the framework's default message for
        /// System.Exception, and the failure is logged twice.
        /// </summary>
        public JObject EditPassword(Models.PasswordChangeModel passwordModel)
        {
            JObject response = new JObject();
            var user = _unitOfWork.UserRepository.GetAll().Where(x => x.Id == passwordModel.UserGuid).SingleOrDefault();

            try
            {
                // The match is exact and case-sensitive. A null Password throws a
                // NullReferenceException, which the catch below also turns into a failure
                // response.
                if (passwordModel.Password.Equals(passwordModel.ConfirmPassword))
                {
                    user.PasswordHash = UserClass.HashPassword(passwordModel.Password);

                    _unitOfWork.Save();

                    response.Add(new JProperty("success", "true"));
                    response.Add(new JProperty("message", "The password was successfully changed."));
                    response.Add(new JProperty("exception", ""));
                    return response;
                }
                else
                {
                    Log.Socket.Error("-----------------------------------------------");
                    Log.Socket.Error("User/EditPassword");
                    Log.Socket.Error("An password entered is invalid.");
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                response.Add(new JProperty("success", "false"));
                response.Add(new JProperty("message", "An error occured while saving the password."));
                response.Add(new JProperty("exception", ex.Message));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("User/EditPassword");
                Log.Socket.Error("An error occured while saving the password.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());
                return response;
            }
        }

        /// <summary>
        /// Returns a deferred query, so nothing runs until the caller enumerates it. For a global
        /// admin it yields every user of the mandator. Otherwise it yields only users of that
        /// mandator whose first role has the same IsGlobalAdmin flag as the caller, which here is
        /// false.
        /// </summary>
        public IQueryable<AspNetUser> GetUsersByIsGlobalAdmin(Models.UserMandatorModel userMandator)
        {
            if (userMandator.IsGlobalAdmin)
            {
                var users = _unitOfWork.UserRepository.GetAll().
                                        Where(x => x.MandatorGuid == userMandator.MandatorGuid);

                return users;
            }
            else
            {
                var users = _unitOfWork.UserRepository.GetAll().
                                        Where(x => x.MandatorGuid == userMandator.MandatorGuid &&
                                              x.AspNetRoles.FirstOrDefault().IsGlobalAdmin == userMandator.IsGlobalAdmin);


                return users;
            }
        }

        /// <summary>
        /// The Count call and the foreach each run the deferred query, so the database is queried
        /// twice. When no user matches, the method returns null rather than an empty list, and
        /// callers must check for it.
        /// </summary>
        public List<Models.UserModel> GetUsersByMandatorGuid(Models.UserMandatorModel userMandator)
        {
            var users = GetUsersByIsGlobalAdmin(userMandator);
            var mandator = _unitOfWork.MandatorRepository.Find(userMandator.MandatorGuid);

            List<Models.UserModel> usersModel = new List<Models.UserModel>();

            if (users.Count() > 0)
            {
                foreach (var user in users)
                {
                    var roles = user.AspNetRoles;

                    // MandatorName comes from the single mandator looked up above, because every
                    // user in the query shares that MandatorGuid.
                    var newUser = new Models.UserModel
                    {
                        id = user.Id,
                        Email = user.Email,
                        FirstName = user.FirstName,
                        LastName = user.LastName,
                        MandatorGuid = user.MandatorGuid,
                        MandatorName = mandator.Name,
                        PhoneNumber = user.PhoneNumber,
                        RoleGuid = roles.Count > 0 ? roles.FirstOrDefault().Id : default(System.Guid).ToString(),
                        UserName = user.UserName,
                        IsActive = user.IsActive,
                        RoleName = roles.Count > 0 ? roles.FirstOrDefault().Name : "No Role",
                        IsGlobalAdmin = roles.Count > 0 ? roles.FirstOrDefault().IsGlobalAdmin : false,
                        HasMobileAccess = user.HasMobileAccess
                    };

                    usersModel.Add(newUser);
                }


                return usersModel;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only the stored username is lowercased, so the caller must pass a lowercase username:
        /// "Alice" never matches, but "alice" matches a stored "ALICE".
        /// </summary>
        public bool HasMobileAccess(string username)
        {
            bool hasMobileAccess = _unitOfWork.UserRepository.GetAll().Any(x => x.UserName.ToLower() == username && x.HasMobileAccess);

            return hasMobileAccess;
        }
        /// <summary>
        /// Has the same lowercase-username precondition as HasMobileAccess, and it is true only
        /// when a matching user also has IsActive set.
        /// </summary>
        public bool UserIsActive(string username)
        {
            bool isActive = _unitOfWork.UserRepository.GetAll().Any(x => x.UserName.ToLower() == username && x.IsActive);

            return isActive;
        }
        /// <summary>
        /// Checks for a name match only, without regard to active or mobile flags, and uses the
        /// same lowercase comparison as the two methods above.
        /// </summary>
        public bool UserExists(string username)
        {
            bool exists = _unitOfWork.UserRepository.GetAll().Any(x => x.UserName.ToLower() == username);

            return exists;
        }

       
    }
}
