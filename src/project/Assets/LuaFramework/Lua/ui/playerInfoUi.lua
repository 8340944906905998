local registry = require "wrap.registry"

local M = {}

function M.GetStCutdown()
    local player = registry.player
    if player.stamina >= 50 then
        M.nextTime = nil
        return ""
    end
    local now = os.time()
    M.nextTime = M.nextTime or now + 300
    if now >= M.nextTime then
        player.stamina = math.min(player.stamina + 5, 50)
        M.nextTime = nil
        return M.GetStCutdown()
    end
    local left = M.nextTime - now
    return string.format("%02d:%02d", left // 60, left % 60)
end

function M.addStamina(v)
    registry.player.stamina = math.max(registry.player.stamina + v, 0)
end

function M.addGold(v)
    registry.player.gold = registry.player.gold + v
end

function M.addShields(v)
    registry.player.shield = math.min(registry.player.shield + v, 3)
end

return M
