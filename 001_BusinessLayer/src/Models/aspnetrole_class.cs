/*
 * Manages roles and the links between roles and module permissions, using one UnitOfWork that the
 * constructor builds from the given context and that every method shares. Each write builds or
 * looks up entities, then calls Save. The outcome comes back as a JObject with the string fields
 * success, message and exception. Failures are logged as several Error lines headed by a separator
 * and the method tag. EditRolePermission and DeleteRole first clear a role's permissions through
 * DeleteRolePermissionByRoleId, which removes each row via DeleteRolePermissionByGuid;
 * EditRolePermission then re-adds the chosen set through the AddRolePermission overload that
 * rethrows. getPermissionsForRoleId merges granted and ungranted module permissions into
 * name-sorted module groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity.Infrastructure;

namespace com.selvenex.services.mppa.businessLayer.Models
{    
	public class AspNetRoleClass
	{
		#region  Class constructor and other declarations.
        /// <summary>
        /// Created once per instance in the constructor; every query, insert, delete and Save below
        /// goes through this one unit of work.
        /// </summary>
        private UnitOfWork _unitOfWork;
        public AspNetRoleClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }
        #endregion
			#region AspNetRole
			/// <summary>
			/// Reads every role and copies Id, Name and IsGlobalAdmin into new models. The list is
			/// filled in memory, so any filter a caller adds to the returned IQueryable runs in
			/// memory over these copies, not in the database.
			/// </summary>
			public IQueryable<AspNetRoleModel> GetRoles()
			{
				var AspNetRole = _unitOfWork.AspNetRoleRepository.GetAll();
				List<AspNetRoleModel> rolesList=new List<AspNetRoleModel>();
				foreach(AspNetRole rol in AspNetRole)
				{
					AspNetRoleModel roleData=new AspNetRoleModel();
					roleData.Id=rol.Id;
					roleData.Name=rol.Name;
          roleData.IsGlobalAdmin=rol.IsGlobalAdmin; 
					rolesList.Add(roleData);
				}
				return rolesList.AsQueryable();
			}

			

			/// <summary>
			/// Only Name is taken from the input. The Id is a fresh Guid string and IsGlobalAdmin
			/// always starts false; it can later be set through EditRolePermission.
			/// </summary>
			public JObject AddNewRole(AspNetRoleModel role)
			{
				AspNetRole roledb = new AspNetRole();
				roledb.Id = Guid.NewGuid().ToString();
				roledb.Name = role.Name;
        roledb.IsGlobalAdmin=false;
				// The entity is queued before the try, so only Save can raise the errors that the
				// three catches below turn into messages.
				_unitOfWork.AspNetRoleRepository.Add(roledb);
				JObject msg=new JObject();

          try
          {
              _unitOfWork.Save();
              msg.Add(new JProperty("success","true"));
              msg.Add(new JProperty("message", "The role was successfully added"));
              msg.Add(new JProperty("exception", ""));
              return msg;
          }
          catch (DbUpdateException ex)
          {
              // Every DbUpdateException is reported as an existing role, whatever its cause, with
              // the inner exception text in the exception field.
              msg.Add(new JProperty("success", "false"));
              msg.Add(new JProperty("message", "A role with given details already exists."));
              msg.Add(new JProperty("exception", ex.InnerException.ToString()));

              Assets.Log.Socket.Error("-----------------------------------------------"); 
              Assets.Log.Socket.Error("AspNetRole/AddNewRole"); 
              Assets.Log.Socket.Error("A role with given details already exists."); 
              Assets.Log.Socket.Error("Message:"+ ex.Message);
              Assets.Log.Socket.Error("Inner Exception:"+ex.InnerException.ToString());
              return msg;
          }
        catch (System.Data.Entity.Validation.DbEntityValidationException ex)
        {
              // Validation failures are reported as empty fields; here the exception field carries
              // the outer message, not the inner one.
              msg.Add(new JProperty("success", "false"));
              msg.Add(new JProperty("message", "Please complete all the empty fields."));
              msg.Add(new JProperty("exception", ex.Message.ToString()));

              Assets.Log.Socket.Error("-----------------------------------------------"); 
              Assets.Log.Socket.Error("AspNetRole/AddNewRole"); 
              Assets.Log.Socket.Error("Please complete all the empty fields."); 
              Assets.Log.Socket.Error("Message:"+ ex.Message);
              Assets.Log.Socket.Error("Inner Exception:"+ex.InnerException);
              return msg;
          }
        catch (Exception e)
            {
                // Any other failure ends here; Convert.ToString turns a null inner exception into
                // an empty string instead of throwing.
                msg.Add(new JProperty("success", "false"));
                msg.Add(new JProperty("message", "ERRRR."));
                msg.Add(new JProperty("exception", Convert.ToString(e.InnerException)));

                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("AspNetRole/AddNewRole");
                Assets.Log.Socket.Error("ERRRR.");
                Assets.Log.Socket.Error("Message:" + e.Message);
                Assets.Log.Socket.Error("Inner Exception:"+ e.InnerException);
                return msg;
            }
        }
      

			/// <summary>
			/// Looks the role up by exact Id and copies only Name; IsGlobalAdmin and the role's
			/// permissions are not touched here.
			/// </summary>
			public JObject UpdateRole(AspNetRoleModel updateRole)
			{
				// SingleOrDefault throws if more than one role matches, and this lookup runs
				// before the try, so that exception reaches the caller instead of becoming a
				// JObject.
				AspNetRole roledb = _unitOfWork.AspNetRoleRepository.GetAll().Where(x => x.Id == updateRole.Id).SingleOrDefault();
                roledb.Name = updateRole.Name;
                JObject msg = new JObject();
                try
                {
                    _unitOfWork.Save();     
                    msg.Add(new JProperty("success", "true"));
                    msg.Add(new JProperty("message", "The role was successfully edited"));
                    msg.Add(new JProperty("exception", ""));
                    return msg;
                }
                catch (Exception e)
                {
					msg.Add(new JProperty("success","false"));
                    msg.Add(new JProperty("message", "An error occured"));
                   	msg.Add(new JProperty("exception", e.Message));

                    Assets.Log.Socket.Error("-----------------------------------------------"); 
                    Assets.Log.Socket.Error("AspNetRole/UpdateRole"); 
                    Assets.Log.Socket.Error("An error occured"); 
                    Assets.Log.Socket.Error("Message:"+e.Message);
                    Assets.Log.Socket.Error("Inner Exception:"+e.InnerException);
                    return msg;
                }
			}

			/// <summary>
			/// Inserts one role-to-module-permission link and saves it at once. On failure it logs
			/// and rethrows, which lets EditRolePermission's catch stop its loop and report the
			/// error. It returns the saved entity with its new Guid.
			/// </summary>
			public RolePermission AddRolePermission(string roleId, Guid modulePermissionGuid)
			{
				RolePermission rolepermdb = new RolePermission();
	            rolepermdb.Guid = Guid.NewGuid();
                rolepermdb.ModulePermissionGuid = modulePermissionGuid;
                // RoleGuid holds the role's string Id, not a Guid value.
                rolepermdb.RoleGuid = roleId;
				
                try
                {
                    _unitOfWork.RolePermissionRepository.Add(rolepermdb);
                    _unitOfWork.Save();
                }
                catch (Exception e)
                {
                    Assets.Log.Socket.Error("-----------------------------------------------"); 
                    Assets.Log.Socket.Error("AspNetRole/AddRolePermission"); 
                    Assets.Log.Socket.Error("An error occured"); 
                    Assets.Log.Socket.Error("Message:"+e.Message);
                    Assets.Log.Socket.Error("Inner Exception:"+e.InnerException);
                    throw;
                }

                return rolepermdb;
			}

			/// <summary>
			/// Selects rows through the navigation AspNetRole.Id, then deletes each one through
			/// DeleteRolePermissionByGuid, which saves per row. The JObjects those calls return are
			/// not inspected, so the result reported here comes only from the closing Save.
			/// </summary>
			public JObject DeleteRolePermissionByRoleId(string roleId)
			{
				JObject msg = new JObject();
	             IQueryable<RolePermission> rolesPermission = _unitOfWork.RolePermissionRepository.GetAll().Where(x=>x.AspNetRole.Id==roleId);
				// Count runs its own query before the loop enumerates the rows. A role with no
				// rows still reports success, so DeleteRole and EditRolePermission can call this
				// without checking first.
				if (rolesPermission.Count() != 0)
                {
                    foreach (RolePermission itemRolePermission in rolesPermission)
                    {
                        DeleteRolePermissionByGuid(itemRolePermission.Guid);
                    }

                    try
                    {
                        _unitOfWork.Save();
                        msg.Add(new JProperty("success","true"));
					    msg.Add(new JProperty("message", "The role permission was successfully deleted"));
					    msg.Add(new JProperty("exception",""));
					    return msg;
                    }
                    catch (Exception e)
                    {
                        msg.Add(new JProperty("success","false"));
					    msg.Add(new JProperty("message", "An error occured"));
					    msg.Add(new JProperty("exception", e.Message));
					    
					   	 Assets.Log.Socket.Error("-----------------------------------------------"); 
						 Assets.Log.Socket.Error("AspNetRole/DeleteRolePermissionByRoleId"); 
						 Assets.Log.Socket.Error("An error occured"); 
						 Assets.Log.Socket.Error("Message:"+e.Message);
						 Assets.Log.Socket.Error("Inner Exception:"+e.InnerException);
                        return msg;
                    }
                }
                else
                {
                    msg.Add(new JProperty("success","true"));
				    msg.Add(new JProperty("message", "The role doesn't have any permissions"));
				    msg.Add(new JProperty("exception",""));
				    return msg;
                }
			}

			/// <summary>
			/// Finds the row by primary key. A missing row is not treated as an error: it returns
			/// success true with a not-found message.
			/// </summary>
			public JObject DeleteRolePermissionByGuid(Guid rolePermissionGuid)
			{
				RolePermission rolepermdb = _unitOfWork.RolePermissionRepository.Find(rolePermissionGuid);
				JObject msg = new JObject();
                if (rolepermdb != null)
                {
                    _unitOfWork.RolePermissionRepository.Delete(rolepermdb);
                   
                    try
                    {
                        _unitOfWork.Save();
					    msg.Add(new JProperty("success","true"));
					    msg.Add(new JProperty("message", "The role permission was successfully deleted"));
					    msg.Add(new JProperty("exception",""));
					    return msg;
                    }
                    catch(Exception e)
                    {
                        msg.Add(new JProperty("success","false"));
					    msg.Add(new JProperty("message", "An error occured"));
					    msg.Add(new JProperty("exception", e.Message));

                        Assets.Log.Socket.Error("-----------------------------------------------"); 
                        Assets.Log.Socket.Error("AspNetRole/DeleteRolePermissionByGuid"); 
                        Assets.Log.Socket.Error("An error occured"); 
                        Assets.Log.Socket.Error("Message:"+e.Message);
                        Assets.Log.Socket.Error("Inner Exception:"+e.InnerException);
                        return msg;
                    }
                }
                else
                {
                    msg.Add(new JProperty("success","true"));
				    msg.Add(new JProperty("message", "The RolePermission with the specified Guid was not found"));
				    msg.Add(new JProperty("exception",""));
				    return msg;
                }
			}

			/// <summary>
			/// Replaces a role's whole permission set. First all existing rows are deleted, then
			/// IsGlobalAdmin is saved, then each requested module permission is added and saved one
			/// at a time. Each step commits on its own, so a failure partway leaves the earlier
			/// deletes and adds in place while the result reports false.
			/// </summary>
			public JObject EditRolePermission(RolePermissionFrontModel rolePermissionsModel)
			{
 			    // Runs outside the try, and its JObject result is ignored, so a failed delete does
 			    // not stop IsGlobalAdmin from being saved or the permissions from being re-added.
 			    DeleteRolePermissionByRoleId(rolePermissionsModel.RoleGuid);
			    JObject msg = new JObject();
	        try
	        {
	     	    AspNetRole role = _unitOfWork.AspNetRoleRepository.GetAll().Where(x=>x.Id==rolePermissionsModel.RoleGuid).SingleOrDefault();
	     	  role.IsGlobalAdmin=rolePermissionsModel.IsGlobalAdmin; 
	          _unitOfWork.Save();

	                foreach (RolePermissionFrontModelItem rolePerm in rolePermissionsModel.RolePermissions)
                    {
                        // This overload rethrows, so the first failing add jumps to the catch and
                        // later items are skipped. For example, with three requested permissions
                        // and the second failing, the first stays saved and the third is never
                        // added.
                        AddRolePermission(rolePermissionsModel.RoleGuid, rolePerm.ModulePermissionGuid);
                    }
                    msg.Add(new JProperty("success","true"));
                    msg.Add(new JProperty("message", "The role permission was successfully edited"));
                    msg.Add(new JProperty("exception", ""));
                    return msg;
	        }
	        catch (Exception e)
	        {
                msg.Add(new JProperty("success","false"));
	            msg.Add(new JProperty("message", "An error occured"));
	            msg.Add(new JProperty("exception", e.Message));

	             Assets.Log.Socket.Error("-----------------------------------------------"); 
	             Assets.Log.Socket.Error("AspNetRole/EditRolePermission"); 
	             Assets.Log.Socket.Error("An error occured"); 
	             Assets.Log.Socket.Error("Message:"+e.Message);
	             Assets.Log.Socket.Error("Inner Exception:"+e.InnerException);
	            return msg;
	        }
			}

			/// <summary>
			/// Same insert as the string and Guid overload, but it takes a model and reports
			/// failure through a JObject instead of rethrowing.
			/// </summary>
			public JObject AddRolePermission(RolePermissionModel rolePermissionModel)
			{
				RolePermission rolepermdb=new RolePermission();
				rolepermdb.Guid= Guid.NewGuid();
        rolepermdb.ModulePermissionGuid = rolePermissionModel.ModulePermissionGuid;
        rolepermdb.RoleGuid=rolePermissionModel.RoleGuid;
				_unitOfWork.RolePermissionRepository.Add(rolepermdb);
				JObject msg = new JObject();
					        try
					        {
					            _unitOfWork.Save();
					            msg.Add(new JProperty("success","true"));
					            msg.Add(new JProperty("message", "The role permission was successfully added"));
					            msg.Add(new JProperty("exception", ""));
					            return msg;
					        }
					        catch (Exception e)
					        {
					            msg.Add(new JProperty("success","false"));
					            msg.Add(new JProperty("message", "An error occured"));
					            msg.Add(new JProperty("exception", e.Message));

					             Assets.Log.Socket.Error("-----------------------------------------------"); 
					             Assets.Log.Socket.Error("AspNetRole/AddRolePermission"); 
					             Assets.Log.Socket.Error("An error occured"); 
					             Assets.Log.Socket.Error("Message:"+e.Message);
					             Assets.Log.Socket.Error("Inner Exception:"+e.InnerException);
					            return msg;
					        }

			}
			/// <summary>
			/// The role's permission rows are removed before the role, so no RolePermission row
			/// still points at it when it is deleted. The JObject from that call is ignored, and
			/// only the final Save decides the result reported here.
			/// </summary>
			public JObject DeleteRole(string roleId)
			{
				DeleteRolePermissionByRoleId(roleId);
				AspNetRole roledb=_unitOfWork.AspNetRoleRepository.GetAll().Where(x=>x.Id == roleId).SingleOrDefault();
				_unitOfWork.AspNetRoleRepository.Delete(roledb);
				JObject msg = new JObject();
					        try
					        {
					            _unitOfWork.Save();
					            msg.Add(new JProperty("success","true"));
					            msg.Add(new JProperty("message", "The role and role permissions were successfully deleted"));
					            msg.Add(new JProperty("exception", ""));
					            return msg;
					        }
					        catch (Exception e)
					        {
					            msg.Add(new JProperty("success","false"));
					            msg.Add(new JProperty("message", "An error occured"));
					            msg.Add(new JProperty("exception", e.Message));

					             Assets.Log.Socket.Error("-----------------------------------------------"); 
					             Assets.Log.Socket.Error("AspNetRole/DeleteRole"); 
					             Assets.Log.Socket.Error("An error occured"); 
					             Assets.Log.Socket.Error("Message:"+e.Message);
					             Assets.Log.Socket.Error("Inner Exception:"+e.InnerException);
					            return msg;
					        }
			}


      /// <summary>
      /// Builds the permission matrix for one role. Granted rows come first, marked HasPermission
      /// true. Then comes every module permission whose ModuleGuid and PermissionGuid pair is not
      /// already listed, marked false. The result is grouped by module name for display.
      /// </summary>
      public PermissionsWithGlobalAdmin getPermissionsForRoleId(string roleId)
      {
        PermissionsWithGlobalAdmin returnData=new PermissionsWithGlobalAdmin();
        List<PermissionsModelFrontEnd> allPermissions = new List<PermissionsModelFrontEnd>();
        
        IQueryable<RolePermission> rolePermissions = _unitOfWork.RolePermissionRepository.GetAll().Where(x=>x.AspNetRole.Id==roleId);
        PermissionsModelFrontEnd permissionsData;
        foreach (var rolePermission in rolePermissions)
        {
          permissionsData = new PermissionsModelFrontEnd();
          permissionsData.ModuleGuid = rolePermission.ModulePermission.ModuleGuid;
          // Module and permission names come through the linked ModulePermission's navigation
          // properties.
          permissionsData.ModuleName = rolePermission.ModulePermission.Module.Name;
          permissionsData.PermissionGuid = rolePermission.ModulePermission.PermissionGuid;
          permissionsData.PermissionName = rolePermission.ModulePermission.Permission.Name;
          permissionsData.HasPermission = true;
          permissionsData.ModulePermissionGuid = rolePermission.ModulePermissionGuid;
          allPermissions.Add(permissionsData);
        }

        IQueryable<ModulePermission> modulePermissions = _unitOfWork.ModulePermissionRepository.GetAll();
				foreach (ModulePermission item in modulePermissions)
				{
					permissionsData=new PermissionsModelFrontEnd();
					permissionsData.ModuleGuid = item.ModuleGuid;
          permissionsData.ModuleName = item.Module.Name;
          permissionsData.PermissionGuid = item.PermissionGuid;
          permissionsData.PermissionName = item.Permission.Name;
          permissionsData.HasPermission = false;
          permissionsData.ModulePermissionGuid = item.Guid;
					// The pair check keeps a granted permission from appearing a second time as
					// ungranted. Ungranted entries carry the ModulePermission's own Guid, the
					// value the AddRolePermission overloads store as ModulePermissionGuid.
					if (!allPermissions.Any(x => x.ModuleGuid == item.ModuleGuid && x.PermissionGuid == item.PermissionGuid))
						allPermissions.Add(permissionsData);
				}

      // Sorting by ModuleName puts all entries of a module next to each other, which the grouping
      // loop below relies on. List.Sort is not stable, so the order inside a module is set by the
      // per-group sort instead.
      allPermissions.Sort(delegate(PermissionsModelFrontEnd f1, PermissionsModelFrontEnd f2)
                      {
                        return f1.ModuleName.CompareTo(f2.ModuleName);
                      });
      string lastModuleName="";
      PermissionsModelGroupped permissionsModelGroupped=new PermissionsModelGroupped();
      List<PermissionsModelGroupped> allDataGroupped=new List<PermissionsModelGroupped>();
      PermissionsGroupped permissionsGroupped;
      // A new group starts whenever the module name differs from the previous entry, so groups are
      // keyed by name, and each group takes the ModuleGuid of its first entry. Example: Users/Read
      // true, Users/Write false and Orders/Read false become the groups Orders [Read false] and
      // Users [Read true, Write false].
      foreach(var perm in allPermissions)
      {
        if(perm.ModuleName!=lastModuleName)
        {
          permissionsModelGroupped=new PermissionsModelGroupped();
          permissionsModelGroupped.PermissionGrouped=new List<PermissionsGroupped>();
          permissionsModelGroupped.ModuleName=perm.ModuleName;
          permissionsModelGroupped.ModuleGuid=perm.ModuleGuid;
          lastModuleName=perm.ModuleName;
          allDataGroupped.Add(permissionsModelGroupped);
        }

        if(perm.ModuleName==lastModuleName)
        {
          permissionsGroupped=new PermissionsGroupped();
          permissionsGroupped.PermissionGuid=perm.PermissionGuid;
          permissionsGroupped.PermissionName=perm.PermissionName;
          permissionsGroupped.HasPermission=perm.HasPermission;
          permissionsGroupped.ModulePermissionGuid=perm.ModulePermissionGuid;
          permissionsModelGroupped.PermissionGrouped.Add(permissionsGroupped);
          // The group is re-sorted after each add, so it is in PermissionName order once the loop
          // ends.
          permissionsModelGroupped.PermissionGrouped.Sort(delegate(PermissionsGroupped f1, PermissionsGroupped f2)
                      {
                        return f1.PermissionName.CompareTo(f2.PermissionName);
                      });
        }
      }

        // IsGlobalAdmin is read from the role row itself, not derived from the permission rows
        // gathered above.
        returnData.IsGlobalAdmin=_unitOfWork.AspNetRoleRepository.GetAll().Where(x=>x.Id==roleId).SingleOrDefault().IsGlobalAdmin;
        returnData.PermissionsModelList=allDataGroupped;
        return returnData;
      }
		#endregion
	}
}
