-- 监控服务器替身（stand-in）的数据库：连接时若 DataCenter.db 不存在则由本脚本建立，表都为空
CREATE TABLE Equip (equip_no integer primary key, equip_nm text, related_pic text, related_video text, ZiChanID text, PlanNo text,
  equip_detail text, acc_cyc integer, proc_advice text, out_of_contact text, contacted text, event_wav text, communication_drv text,
  local_addr text, equip_addr text, communication_param text, communication_time_param text, AlarmRiseCycle integer,
  raw_equip_no integer, tabname text, attrib integer, SafeTime text, alarm_scheme integer);
CREATE TABLE ycp (equip_no integer, yc_no integer, yc_nm text, val_min real, restore_min real, restore_max real, val_max real, unit text,
  related_pic text, related_video text, ZiChanID text, PlanNo text, curve_rcd integer, mapping integer, curve_limit real, yc_min real,
  yc_max real, physic_min real, physic_max real, val_trait integer, main_instruction text, minor_instruction text,
  alarm_acceptable_time integer, restore_acceptable_time integer, alarm_repeat_time integer, proc_advice text, lvl_level integer,
  AlarmRiseCycle integer, outmin_evt text, outmax_evt text, wave_file text, alarm_shield text, SafeTime text, alarm_scheme integer);
CREATE TABLE yxp (equip_no integer, yx_no integer, yx_nm text, evt_01 text, evt_10 text, related_pic text, related_video text,
  ZiChanID text, PlanNo text, inversion integer, proc_advice_r text, proc_advice_d text, level_r integer, level_d integer,
  initval integer, val_trait integer, main_instruction text, minor_instruction text, alarm_acceptable_time integer,
  restore_acceptable_time integer, alarm_repeat_time integer, wave_file text, alarm_shield text, AlarmRiseCycle integer,
  SafeTime text, alarm_scheme integer);
CREATE TABLE SetParm (equip_no integer, set_no integer, set_nm text, set_type text, main_instruction text, minor_instruction text,
  record integer, action text, value text, canexecution integer);
CREATE TABLE YcYxEvt (equip_no integer, ycyx_no integer, ycyx_type text, event text, time datetime, level integer, proc_advice text,
  confirmed integer default 0, user_confirmed text, dt_confirmed datetime, wave_file text, related_pic text, related_video text, PlanNo text);
CREATE TABLE SetEvt (equip_no integer, event text, operator text, time datetime);
CREATE TABLE SysEvt (event text, time datetime);
CREATE TABLE GWUser (Name text, Password text, Roles text);
CREATE TABLE GWSnapshotConfig (Name text, LevelMin integer, LevelMax integer);
CREATE TABLE GW_VideoInfo (EquipNum integer, ID integer, Name text, Url text);
CREATE TABLE GWProcWeekTable (WeekTableID text, Time text);
CREATE TABLE GWProcCycleTable (TableID integer primary key, ProcName text, Cycle text, BeginTime text);
CREATE TABLE GWAddinModule (ID integer, Name text, ClassName text, MultiScreens integer);
-- 替身自己的表：Web用户权限（列表为逗号分隔的文本）、遥测历史、维护记录
CREATE TABLE WebUser (Name text primary key, IsAdministrator integer default 0, Control_Equip_List text default '',
  Control_SetItem_List text default '', Browse_Equip_List text default '', Browse_SpecialEquip_List text default '',
  AddinModule_List text default '', Browse_Pages_List text default '');
CREATE TABLE HistoryYc (equip_no integer, yc_no integer, time datetime, value real);
CREATE TABLE WeihuRecord (ID integer primary key, ZiChanID text, Name text, Record text, Photos integer, time datetime);
